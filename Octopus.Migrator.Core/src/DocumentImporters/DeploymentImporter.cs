/*
 * Imports deployment documents. Deployments older than the context's cutoff are filtered out, and
 * the ones kept are converted by remapping each reference to a destination id. When a deployment
 * has no channel, it gets one from its release or from its project's channels, and a default
 * channel is created if the project has none. A deployment that still lacks any required reference
 * is skipped by returning null. Existing deployments are matched on their creation time and name.
 */
using System;
using System.Linq;
using FluentValidation;
using Octopus.Shared.Util;
using Octopus.Core.Model.Projects;
using Octopus.Core.Model.Users;
using Octopus.CoreUtilities;
using Octopus.CoreUtilities.Extensions;
using Octopus.Migrator.Core.ImportProcess;
using Octopus.Server.MessageContracts;
using Octopus.Server.MessageContracts.Extensions;
using Octopus.Server.MessageContracts.Features.DeploymentEnvironments;
using Octopus.Server.MessageContracts.Features.Projects;
using Octopus.Server.MessageContracts.Features.Projects.Channels;
using Octopus.Server.MessageContracts.Features.Projects.Releases;
using Octopus.Server.MessageContracts.Features.Projects.Releases.Deployments;
using Octopus.Server.MessageContracts.Features.Tasks;
using Octopus.Server.MessageContracts.Features.Tenants;
using Octopus.Diagnostics;
using Octopus.Core.RelationalStorage;

namespace Octopus.Migrator.Core.DocumentImporters
{
    public class DeploymentImporter : ExecutionImporter<Deployment, DeploymentId>
    {
        /// <summary>
        /// Runs before the class is first used. It maps the DeploymentState type name recorded
        /// under the "Octopus.Server" assembly onto the local DeploymentState type, so serialized
        /// state can be bound.
        /// </summary>
        static DeploymentImporter()
        {
            TypeConversionBinder.Instance.RegisterTypeConversion("Octopus.Server",
                "Octopus.Server.Orchestration.Deploy.DeploymentState", typeof(DeploymentState));
        }

        public DeploymentImporter(IValidator<Deployment> validator, ISystemLog systemLog) : base(validator, systemLog)
        {
        }

        public override string GetKeyForDestination(Deployment destination)
        {
            // Because release and task are unique, there should never be overlap between deployments
            return MakeKey(destination.Created.UtcTicks, destination.Name);
        }

        public override bool Filter(ImportedDocument source, ImportContext context)
        {
            var destination = source.Import<Deployment>();

            // Deployments created before context.Oldest are counted as skipped for being too old
            // and are not imported.
            if (context.Oldest > destination.Created)
            {
                context.Result.Increment(ReplaceStatus.SkippedTooOld, "Deployment");
                return false;
            }

            return true;
        }

        protected override Deployment Convert(ImportedDocument source, ImportContext context, string destinationId,
            Deployment existing)
        {
            // The base conversion runs first. Every id after it is then turned from its source
            // value into the destination space's value.
            var deployment = base.Convert(source, context, destinationId, existing);
            deployment.ProjectId = RemapOrLogWarning(context, deployment.ProjectId.Value, source.SourceId, source.SourceSpaceId)
                .ToProjectId();
            deployment.ReleaseId = RemapOrLogWarning(context, deployment.ReleaseId.Value, source.SourceId, source.SourceSpaceId)
                .ToReleaseId();
            deployment.EnvironmentId = RemapOrLogWarning(context, deployment.EnvironmentId.Value, source.SourceId, source.SourceSpaceId)
                .ToDeploymentEnvironmentId();
            // The manifest variable set is optional, so it is remapped without the warning that
            // the required references get.
            deployment.ManifestVariableSetId =
                context.IdentityMap.RemapOptional(source.SourceSpaceId, deployment.ManifestVariableSetId);
            deployment.TaskId = RemapOrLogWarning(context, deployment.TaskId, source.SourceId, source.SourceSpaceId);
            deployment.ChannelId = RemapOrLogWarning(context, deployment.ChannelId?.Value, source.SourceId, source.SourceSpaceId)
                .ToChannelId();
            deployment.TenantId = RemapOrLogWarning(context, deployment.TenantId?.Value, source.SourceId, source.SourceSpaceId).ToTenantId();
            deployment.DeployedToMachineIds = deployment.DeployedToMachineIds
                .Select(id => RemapOrLogWarning(context, id, source.SourceId, source.SourceSpaceId))
                .ToReferenceCollection();

            // Runs after ReleaseId and ProjectId are remapped, because it looks these up in the
            // destination transaction.
            AssignMissingChannel(deployment, context);

            if (deployment.DeploymentProcessId != null)
                deployment.DeploymentProcessId = RemapOrLogWarning(context, deployment.DeploymentProcessId, source.SourceId, source.SourceSpaceId);

            // Don't lose array order
            if (existing != null) deployment.Created = existing.Created;

            // An empty DeployedBy is filled with the system user's username and a warning is
            // logged.
            if (string.IsNullOrEmpty(deployment.DeployedBy))
            {
                deployment.DeployedBy = User.SystemUser.Username;
                SystemLog.Warn($"  Deployment '{deployment.Name}' ({source.SourceId}) was missing the DeployedBy username so it has been set as the SystemUser");
            }

            // Each required reference that is still null after remapping and channel assignment is
            // listed by name. If any remain, the deployment is skipped by returning null.
            var missing = new[]
            {
                new { item = deployment.ProjectId?.Value, name = "project" },
                new { item = deployment.ReleaseId?.Value, name = "release" },
                new { item = deployment.EnvironmentId?.Value, name = "environment" },
                new { item = deployment.TaskId, name = "task" },
                new { item = deployment.ChannelId?.Value, name = "channel" }
            }.Where(x => x.item == null).Select(x => x.name).ToArray();

            if (missing.Length > 0)
            {
                SystemLog.Warn("  Skipping " + source.SourceId + " because it is missing: " + missing.AndList());
                return null;
            }

            return deployment;
        }

        /// <summary>
        /// A channel that is already set is kept. Otherwise the lookup order is the release's
        /// channel, then the project's only channel, then the project's default channel, and
        /// finally a newly created default channel.
        /// </summary>
        void AssignMissingChannel(Deployment deployment, ImportContext context)
        {
            if (!string.IsNullOrWhiteSpace(deployment.ChannelId?.Value)) return;

            if (string.IsNullOrEmpty(deployment.ReleaseId?.Value))
            {
                SystemLog.WarnFormat("   Could not assign deployment {0} to a channel because the release id is empty.",
                    deployment.Id);
                return;
            }

            var releases = context.Transaction.Query<Release>().Where(x => x.Id == deployment.ReleaseId)
                .ToList();
            // The release's channel is used only when exactly one release matches. No match, or
            // several, falls through to the project's channels.
            if (releases.Count == 1)
            {
                deployment.ChannelId = releases.Single().ChannelId;
            }
            else
            {
                if (string.IsNullOrEmpty(deployment.ProjectId?.Value))
                {
                    SystemLog.WarnFormat(
                        "   Could not assign deployment {0} to a channel because the project id is empty.",
                        deployment.Id);
                    return;
                }

                var channels = context.Transaction.Query<Channel>().Where(c => c.ProjectId == deployment.ProjectId)
                    .ToList();

                if (channels.Count == 1)
                {
                    deployment.ChannelId = channels.Single().Id.ToChannelId();
                    return;
                }

                // When a project has several channels and none is marked default, no channel is
                // assigned, and Convert's missing-reference check then applies. SingleOrDefault
                // throws if more than one channel is marked default.
                if (channels.Count > 1)
                {
                    var defaultChannel = channels.SingleOrDefault(c => c.IsDefault);

                    if (defaultChannel == null) return;

                    deployment.ChannelId = defaultChannel.Id.ToChannelId();
                    return;
                }

                // When the project has no channels, a new id is allocated and a default channel is
                // inserted into the same transaction. Later deployments of that project then find
                // this channel.
                var channelId = context.IdAllocator.AllocateId<Channel, string>();

                var c = Channel.DefaultChannel(deployment.SpaceId, deployment.ProjectId,
                    channelId.ToChannelId());

                context.Transaction.Insert(c);
                deployment.ChannelId = c.Id.ToChannelId();
            }
        }
    }
}
