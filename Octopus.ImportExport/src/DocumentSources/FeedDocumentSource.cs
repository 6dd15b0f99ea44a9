using System.Collections.Generic;
using System.Linq;
using Octopus.Core.Model.Feeds;
using Octopus.Core.Packages;
using Octopus.Core.Persistence.Git;
using Octopus.Core.RelationalStorage;
using Octopus.Server.MessageContracts.Features.Feeds;
using Octopus.Shared;

namespace Octopus.ImportExport.DocumentSources
{
    /// <summary>
    /// Exports feeds and, on import, maps each one to an existing feed in the target space or
    /// creates it.
    /// </summary>
    internal class FeedDocumentSource : DocumentSourceBase<Feed, string>
    {
        public void ProcessDocumentsForExport(ExportContext context, string[] ids)
        {
            context.WithinLogContext<Feed>(taskLog =>
            {
                context.DocumentProcessor.Process<Feed>(ids, feed =>
                {
                    context.WithinLogContext<Feed>($"Exported '{feed.Name}'");
                });
            });
        }

        // Note: There are 3 built in feeds that we don't need to migrate because they are board-level singletons,
        // and they have an identifier that won't get otherwise bork-ed in a migration. We don't need to create new
        // instances of them in a destination instance, and we don't need to match them against other feeds, since it
        // Just Won't be a problem. And therefore; we don't need to match the 3rd feed type, because it's an obsolete
        // concept that only still exists to support migrating very old data.
        static readonly HashSet<FeedType> BuiltInFeedTypes = [FeedType.BuiltIn, FeedType.OctopusProject];
        
        /// <summary>
        /// Each imported feed gets its own breadcrumb and log block; the returned mappings link
        /// original ids to target ids.
        /// </summary>
        public ImportProcessingResult<Feed, string> ImportDocuments(ImportContext context, 
            string[] ids, 
            ImportExportBreadcrumb importBreadcrumb)
        {
            return context.WithinLogContext<Feed, ImportProcessingResult<Feed, string>>(taskLog =>
            {
                return context.DocumentProcessor.Process<Feed, string>(ids, importedFeed => importBreadcrumb.WithinChildBreadcrumb(importedFeed.Document, breadcrumb =>
                {
                    var existingFeed = FindMatchingFeed(context, importedFeed);

                    if (existingFeed != null)
                    {
                        // A name or slug match with a different type is a hard failure rather than
                        // a silent remap, since packages would be resolved against the wrong kind
                        // of feed.
                        if (existingFeed.FeedType != importedFeed.Document.FeedType)
                            throw new FeedTypeMismatchException(importedFeed.Document.Name, importedFeed.Document.FeedType, existingFeed.FeedType);
                        
                        context.WithinLogContext<Feed>($"Matched existing '{existingFeed.Name}' (Id: {existingFeed.Id}, Slug: {existingFeed.Slug})");
                        // Matched feeds are reused as they are; the imported feed's settings are
                        // not applied to them.
                        return new ImportedDocumentMapping<Feed, string>(importedFeed.OriginalId, existingFeed);
                    }

                    var toInsert = importedFeed.Document;
                    // The imported document is moved into the target space and inserted itself, so
                    // its Id after Insert is the target id.
                    toInsert.ChangeSpaceId(context.SpaceId);

                    Insert(toInsert, context.QueryExecutor);

                    context.WithinLogContext<Feed>($"Created new '{toInsert.Name}' ({toInsert.Id})");

                    return new ImportedDocumentMapping<Feed, string>(importedFeed.OriginalId, toInsert);
                }, taskLog, LoggingBlockOwnership.HasOwnBlock, false));
            });
        }

        /// <summary>
        /// Built-in feed types are matched by type alone, taking the first such feed in the target;
        /// all others are matched by slug or name.
        /// </summary>
        static Feed? FindMatchingFeed(ImportContext context, ImportDocument<Feed, string> importedFeed)
        {
            return BuiltInFeedTypes.Contains(importedFeed.Document.FeedType) ? context.QueryExecutor.Query<Feed>().FirstOrDefault(de => de.FeedType == importedFeed.Document.FeedType) : context.QueryExecutor.GetBySlugOrName<Feed>(importedFeed.Document.Slug, importedFeed.Document.Name);
        }

        /// <summary>
        /// Controlled failure so the user sees the message telling them to rename one of the feeds.
        /// </summary>
        class FeedTypeMismatchException : ControlledFailureException
        {
            public FeedTypeMismatchException(string clashingName, FeedType importedType, FeedType existingType)
                : base($"The feed '{clashingName}' ({importedType}) could not imported because an existing feed of a different type ({existingType}) has the same name. Please rename one of them and try again")
            {
            }
        }
    }
}
