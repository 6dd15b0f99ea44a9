/*
 * Converts imported feed documents through the base conventions and then normalizes them: a plain
 * feed becomes a NuGet feed, a blank space id falls back to "Spaces-1", and the built-in feed gets
 * a type.
 */
using System;
using Octopus.Core.Model.Feeds;
using Octopus.Core.Packages;
using Octopus.Core.Validation;
using Octopus.Diagnostics;
using Octopus.Migrator.Core.ImportProcess;
using Octopus.Server.MessageContracts.Features.Feeds;
using Octopus.Server.MessageContracts.Features.Spaces;

namespace Octopus.Migrator.Core.DocumentImporters
{
    public class FeedImporter : ConventionBasedImporter<Feed>
    {
        public FeedImporter(IDocumentValidator<Feed> validator, ISystemLog systemLog) : base(systemLog, validator) { }

        protected override Feed Convert(ImportedDocument source, ImportContext context, string destinationId, Feed existing)
        {
            var converted = base.Convert(source, context, destinationId, existing);

            // This is an exact type test, so subclasses returned by the base conversion keep their
            // type. Only a plain Feed is rebuilt as a NuGetFeed carrying over the space, id, name,
            // slug and any feed URI.
            if (converted.GetType() == typeof(Feed))
            {
                var baseFeed = converted;
                converted = new NuGetFeed(
                    converted.SpaceId,
                    converted.Id.ToFeedId(),
                    converted.Name,
                    converted.Slug,
                    (converted as IFeedWithUri)?.FeedUri
                );
                // This is an internal object rather than a property. Need to explicitly set it
                // to get it serialized.
                converted.ChangeUsername(baseFeed.Username);
                converted.ChangePassword(baseFeed.Password);
            }

            // This runs after the rebuild so the default lands on the NuGet copy; a null, empty or
            // whitespace space id all count as blank.
            converted.ChangeSpaceId(string.IsNullOrWhiteSpace(converted.SpaceId?.Value)
                                        ? "Spaces-1".ToSpaceId()
                                        : converted.SpaceId);

            // Only an Unknown type on "feeds-builtin" is changed; a type already set is kept.
            if (converted.Id == "feeds-builtin" && converted.FeedType == FeedType.Unknown)
            {
                converted.ChangeFeedType(FeedType.BuiltIn);
            }

            return converted;
        }
    }
}
