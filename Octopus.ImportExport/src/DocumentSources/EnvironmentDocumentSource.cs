/*
 * Exports deployment environments together with the tag sets their tags belong to, and imports
 * environments into a space. On import, an existing environment with a matching slug or name is
 * reused before any new one is created. Export runs the given ids through the shared document
 * processor, collects the distinct tag ids of newly processed environments, and passes them to the
 * tag set source. Import routes each environment through the processor inside a child breadcrumb.
 * New environments are moved into the target space and get remapped tags before the base-class
 * Insert, which first checks for unmapped ids. The ephemeral overload skips tag handling and
 * instead gives a newly created parent environment the lifecycle it is passed.
 */
using System;
using System.Linq;
using Octopus.Core.Model.Environments;
using Octopus.Core.Model.EnvironmentTags;
using Octopus.Core.Model.Events;
using Octopus.Core.Model.Lifecycles;
using Octopus.Core.Model.Tenants;
using Octopus.Core.Persistence.Git;
using Octopus.Core.RelationalStorage;
using Octopus.Server.MessageContracts.Features.DeploymentEnvironments;

namespace Octopus.ImportExport.DocumentSources
{
    internal class EnvironmentDocumentSource : DocumentSourceBase<DeploymentEnvironmentBase, string>
    {
        /// <summary>
        /// Used in both directions: to export tag sets referenced by exported environments and to
        /// import them before environment tags are attached.
        /// </summary>
        private readonly TagSetDocumentSource tagSetDocumentSource;
        public EnvironmentDocumentSource(TagSetDocumentSource tagSetDocumentSource)
        {
            this.tagSetDocumentSource = tagSetDocumentSource;
        }

        public void ProcessDocumentsForExport(ExportContext context, DeploymentEnvironmentId[] ids)
        {
            // Only NewlyProcessed environments contribute tag ids, and Distinct collapses shared
            // tags; two environments both tagged with one tag produce a single id.
            var tagIdsOfProcessedEnvironments = context.DocumentProcessor.Process<DeploymentEnvironmentBase>(ids.Select(x => x.Value).ToArray(),
                    env => context.WithinLogContext<DeploymentEnvironmentBase>(
                        $"Exported '{env.Name}'",
                        "Environment"))
                .NewlyProcessed
                .Select(e => e.Document)
                .ToArray()
                .SelectMany(env => env.GetTagIds())
                .Distinct()
                .ToArray();

            // The tag set source is not called at all when no newly exported environment carries
            // tags.
            if (tagIdsOfProcessedEnvironments.Length > 0)
                tagSetDocumentSource.ProcessDocumentsToExportByTagIds(context, tagIdsOfProcessedEnvironments);
        }

        public ImportProcessingResult<DeploymentEnvironmentBase, string> ImportDocuments(ImportContext context, System.Collections.Generic.IEnumerable<DeploymentEnvironmentId> ids, ImportExportBreadcrumb importBreadcrumb)
        {
            return context.WithinLogContext<DeploymentEnvironmentBase, ImportProcessingResult<DeploymentEnvironmentBase, string>>(taskLog =>
            {
                // The callback runs per environment document inside a child breadcrumb; each
                // returned mapping pairs the exported id with the environment now stored.
                return context.DocumentProcessor.Process<DeploymentEnvironmentBase, string>(
                    ids.Select(x => x.Value).ToArray(),
                    importedEnvironment => importBreadcrumb.WithinChildBreadcrumb(
                        importedEnvironment.Document,
                        _ => ImportEnvironment(context, importedEnvironment, importBreadcrumb),
                        taskLog));
            }, "Environment");
        }

        /// <summary>
        /// Used when an ephemeral environment needs to be imported so that tenants can be tied to it,
        /// but when it's identical to an existing environment it won't be imported a second time.
        /// </summary>
        public ImportProcessingResult<DeploymentEnvironmentBase, string> ImportDocuments(
            ImportContext context,
            EphemeralEnvironmentLifecycle lifecycle,
            DeploymentEnvironmentId id,
            ImportExportBreadcrumb importBreadcrumb)
        {
            return context.WithinLogContext<DeploymentEnvironmentBase, ImportProcessingResult<DeploymentEnvironmentBase, string>>(taskLog =>
            {
                return context.DocumentProcessor.Process<DeploymentEnvironmentBase, string>(
                    new[] { id }.Select(x => x.Value).ToArray(),
                    importedEnvironment => importBreadcrumb.WithinChildBreadcrumb(
                        importedEnvironment.Document,
                        _ =>
                        {
                            // A slug-or-name match means the environment is treated as identical
                            // and reused, with nothing inserted.
                            var existingEnvMatch = context.QueryExecutor.GetBySlugOrName<DeploymentEnvironmentBase>(
                                importedEnvironment.Document.Slug,
                                importedEnvironment.Document.Name);

                            if (existingEnvMatch != null)
                            {
                                context.WithinLogContext<DeploymentEnvironmentBase>($"Matched existing '{existingEnvMatch.Name}' (Id: {existingEnvMatch.Id}, Slug: {existingEnvMatch.Slug})");

                                return new ImportedDocumentMapping<DeploymentEnvironmentBase, string>(importedEnvironment.OriginalId, existingEnvMatch);
                            }
                            else
                            {
                                // Only a ParentDeploymentEnvironment can be created on this path;
                                // an unmatched environment of any other type stops the import with
                                // an exception.
                                if (importedEnvironment.Document is not ParentDeploymentEnvironment newEphemeralEnvironment)
                                    throw new InvalidOperationException($"Expected a {nameof(ParentDeploymentEnvironment)} but got {importedEnvironment.Document.GetType().FullName}");

                                newEphemeralEnvironment.ChangeSpaceId(context.SpaceId);

                                // The stored environment takes the caller's lifecycle instead of
                                // the one it was exported with.
                                newEphemeralEnvironment.ChangeLifecycleForBentoImport(lifecycle);

                                // Insert serializes the document and throws a BentoIdException if
                                // any unmapped id remains in it.
                                Insert(newEphemeralEnvironment, context.QueryExecutor);

                                context.WithinLogContext<DeploymentEnvironmentBase>($"Created new '{newEphemeralEnvironment.Name}' ({newEphemeralEnvironment.Id})");
                                return new ImportedDocumentMapping<DeploymentEnvironmentBase, string>(importedEnvironment.OriginalId, newEphemeralEnvironment);
                            }
                        }, taskLog));
            }, "Environment");
        }

        /// <summary>
        /// Returns a mapping from the exported id to either the matched existing environment or the
        /// newly inserted one; a match skips tag import entirely.
        /// </summary>
        public ImportedDocumentMapping<DeploymentEnvironmentBase, string> ImportEnvironment(ImportContext context, ImportDocument<DeploymentEnvironmentBase, string> importedEnvironment, ImportExportBreadcrumb importBreadcrumb)
        {
            var existing = context.QueryExecutor.GetBySlugOrName<DeploymentEnvironmentBase>(
                importedEnvironment.Document.Slug,
                importedEnvironment.Document.Name);

            if (existing != null)
            {
                context.WithinLogContext<DeploymentEnvironmentBase>($"Matched existing '{existing.Name}' (Id: {existing.Id}, Slug: {existing.Slug})");
                return new ImportedDocumentMapping<DeploymentEnvironmentBase, string>(importedEnvironment.OriginalId, existing);
            }

            // The imported document object itself is mutated and inserted.
            var newEnvironment = importedEnvironment.Document;
            newEnvironment.ChangeSpaceId(context.SpaceId);

            // Environments have a dependency on tags, but only by the version that we exported (which may not exist)
            // Importing an environment with tags we don't have would add them to the environment, but FK would
            // prevent us adding tags that don't exist. So we need to find the appropriate tags first
            var original = context.DocumentProvider.GetRequired<DeploymentEnvironmentBase, string>(importedEnvironment.OriginalId);
            // Tag ids come from the provider's original document, looked up by the exported id,
            // rather than from the document being stored.
            var tagIds = original.Document.GetTagIds().ToArray();
            if (tagIds.Length > 0)
            {
                // Importing the owning tag sets first ensures the tag rows exist for the foreign
                // keys. RemapIds turns the exported tag ids into the ids used for EnvironmentTag
                // rows that point at the new environment's id.
                var environmentTags = tagSetDocumentSource.ImportDocumentsByTagIds(context, tagIds, importBreadcrumb)
                    .RemapIds(tagIds)
                    .Select(tagId => new EnvironmentTag(newEnvironment.Id, tagId))
                    .ToArray();

                newEnvironment.ChangeTags(environmentTags);
            }

            // Because of the id check inside Insert, any id still left unmapped aborts the import
            // here, before the row is written.
            Insert(newEnvironment, context.QueryExecutor);

            context.WithinLogContext<DeploymentEnvironmentBase>($"Created new '{newEnvironment.Name}' ({newEnvironment.Id})");
            return new ImportedDocumentMapping<DeploymentEnvironmentBase, string>(importedEnvironment.OriginalId, newEnvironment);
        }
    }
}
