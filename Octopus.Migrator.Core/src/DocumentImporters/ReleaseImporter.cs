/*
 * Imports release documents into the destination space, matching each one to an existing release
 * by a key made of its assembly time in UTC ticks and its version. Filter drops releases assembled
 * before the context's cutoff. Convert remaps the project, channel, packages and snapshot
 * references. If the project or channel is still missing after a channel is assigned, Convert
 * returns null. When no release matches by identity, GetExistingDestinationDocument converts the
 * source once more and searches the destination by project and version.
 */
using System;
using System.Linq;
using Octopus.Core.Model.Projects;
using Octopus.Core.Validation;
using Octopus.Diagnostics;
using Octopus.Migrator.Core.ImportProcess;
using Octopus.Server.MessageContracts.Features.Projects;
using Octopus.Server.MessageContracts.Features.Projects.Channels;
using Octopus.Server.MessageContracts.Features.Projects.Releases;
using Octopus.Shared.Util;

namespace Octopus.Migrator.Core.DocumentImporters
{
    /// <summary>
    /// Previously we did not export releases for migration, now we do
    /// as we want the DevOps Insights to be kept up to date.
    /// </summary>
    public class ReleaseImporter : SnapshotImporter<Release, ReleaseId>
    {
        public ReleaseImporter(
            IDocumentValidator<Release> validator,
            ISystemLog systemLog) : base(validator, systemLog)
        {
        }

        /// <summary>
        /// The key is scoped to the source space, and the owner is the project id exactly as stored
        /// in the source document, before any remapping.
        /// </summary>
        public override KeyAndOwner GetKeyForSource(ImportedDocument source, ImportContext context)
        {
            var release = source.Import<Release>();
            var ownerId = release.ProjectId.Value;
            var key = MakeKey(new object[]{release.Assembled.UtcTicks, release.Version});
            return new KeyAndOwner
            {
                Key = new IdentityKey(source.SourceSpaceId, key),
                OwnerId = ownerId
            };
        }

        /// <summary>
        /// This must format its key exactly as GetKeyForSource does, or destination releases will
        /// never match imported ones.
        /// </summary>
        public override string GetKeyForDestination(Release destination)
        {
            return MakeKey(new object[]{destination.Assembled.UtcTicks, destination.Version});
        }

        public override bool Filter(ImportedDocument source, ImportContext context)
        {
            var release = source.Import<Release>();

            // A release assembled strictly earlier than context.Oldest is counted as SkippedTooOld
            // and excluded; one assembled exactly at the cutoff is kept.
            if (context.Oldest > release.Assembled)
            {
                context.Result.Increment(ReplaceStatus.SkippedTooOld, "Release");
                return false;
            }

            return true;
        }

        protected override Release GetExistingDestinationDocument(ImportedDocument source, ImportContext context, Identity identity)
        {
            var existingRelease = base.GetExistingDestinationDocument(source, context, identity);

            // If we don't have an existing release, we can look for a release with the same ProjectId & Version.
            // We need to do this because we can't rely on the Id being the same.
            var tmpRelease = Convert(source, context, identity.DestinationId, null);
            // tmpRelease is built with no existing document, so its ProjectId is already the
            // remapped destination id. Convert also runs when an identity match was found, so its
            // warnings and any default channel it inserts happen in that case too. If Convert
            // returns null, the fallback search is skipped.
            if (existingRelease is null && tmpRelease is not null)
            {
                // When several destination releases share the project and version, the most
                // recently assembled one is taken.
                existingRelease = context.Transaction.Query<Release>()
                    .Where(r => r.ProjectId == tmpRelease.ProjectId && r.Version == tmpRelease.Version)
                    .OrderByDescending(r => r.Assembled)
                    .FirstOrDefault();
            }

            return existingRelease;
        }

        protected override Release Convert(ImportedDocument source,
                                           ImportContext context,
                                           string destinationId,
                                           Release existing)
        {
            var release = base.Convert(source, context, destinationId, existing);

            // Whether the release is kept is decided only by the null checks on ProjectId and
            // ChannelId further down, not by these calls.
            release.ChangeProjectId(RemapOrLogWarning(context, release.ProjectId.Value, source.SourceId, source.SourceSpaceId).ToProjectId());
            release.ChangeChannelId(RemapOrLogWarning(context, release.ChannelId?.Value, source.SourceId, source.SourceSpaceId).ToChannelId());

            RemapSelectedPackages(source, release);
            // This runs after remapping, so channels are looked up under the destination project
            // id.
            AssignMissingChannel(release, context);

            var librarySnapshots = release.LibraryVariableSetSnapshots.Select(x => MapLibraryVariableSetSnapshot(context, x, source)).ToList();
            // Library variable set snapshots that map to null are dropped instead of being kept as
            // empty entries.
            release.LibraryVariableSetSnapshots = librarySnapshots.Where(x => x != null).ToList();

            var normRemapId = RemapOrLogWarning(context, release.ProjectDeploymentProcessSnapshotId.ToLegacyStringId(), source.SourceId, source.SourceSpaceId);
            release.ChangeProjectDeploymentProcessSnapshotId(new DeploymentProcessDatabaseId(normRemapId));
            release.ProjectVariableSetSnapshotId = RemapOrLogWarning(context, release.ProjectVariableSetSnapshotId, source.SourceId, source.SourceSpaceId);

            // This check comes after AssignMissingChannel, so a release whose channel was filled
            // in there is still imported.
            var missingProject = release.ProjectId == null;
            var missingChannel = release.ChannelId == null;

            if (missingProject || missingChannel)
            {
                var missingDependencies = GetMissingDependenciesDescription(missingProject, missingChannel);

                SystemLog.WarnFormat(
                    "  Skipping Release {0} because its dependencies were not satisfied. Missing {1}",
                    source.SourceId,
                    missingDependencies);
                return null;
            }

            // Assembled is part of the matching key, so keeping the existing value stops an update
            // from changing the key the release matches by.
            if (existing != null)
            {
                // Preserve the assembled dates
                release.Assembled = existing.Assembled;
            }

            return release;
        }

        /// <summary>
        /// The only caller here passes at least one true flag, so the last branch is not reached
        /// from this file.
        /// </summary>
        static string GetMissingDependenciesDescription(bool missingProject, bool missingChannel)
        {
            if (missingProject && missingChannel)
                return "project and channel";

            if (missingProject)
                return "project";

            if (missingChannel)
                return "channel";

            return "snapshots";
        }

        /// <summary>
        /// Channel choice, in order: a non-blank channel id is kept; a project with exactly one
        /// channel gets that channel; with several channels, the single one marked IsDefault is
        /// used, and if none is marked the channel stays unset. SingleOrDefault throws if more than
        /// one is marked default. With no channels, a new default channel is created.
        /// </summary>
        void AssignMissingChannel(Release release, ImportContext context)
        {
            if (!string.IsNullOrWhiteSpace(release.ChannelId?.Value))
                return;

            // With no project id there is nothing to query channels by, so the release is left
            // without a channel and Convert skips it.
            if (string.IsNullOrEmpty(release.ProjectId?.Value))
            {
                SystemLog.WarnFormat(
                    "   Could not assign release {0} to a channel because the project id is {1}.", release.Id,
                    release.ProjectId);
                return;
            }

            var channels = context.Transaction.Query<Channel>()
                .Where(c => c.ProjectId == release.ProjectId)
                .ToList();
            if (channels.Count == 1)
            {
                var channel = channels.Single();
                release.ChangeChannelId(channel.Id.ToChannelId());
                return;
            }
            // If there is more than one, see if there's one marked as default
            if (channels.Count > 1)
            {
                var channel = channels.SingleOrDefault(c => c.IsDefault);
                if (channel is null)
                    return;

                release.ChangeChannelId(channel.Id.ToChannelId());
                return;
            }
            //If there are no channels, generate a default channel for this project.
            var defaultId = context.IdAllocator.AllocateId<Channel, string>();
            var defaultChannel = Channel.DefaultChannel(release.SpaceId, release.ProjectId, defaultId.ToChannelId());
            context.Transaction.Insert(defaultChannel);
            release.ChangeChannelId(defaultChannel.Id.ToChannelId());
        }
    }
}
