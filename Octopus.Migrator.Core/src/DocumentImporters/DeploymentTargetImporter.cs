/*
 * Turns imported deployment target JSON into a destination DeploymentTarget and remaps every id
 * that points into the source space. Convert runs the base conversion, remaps the machine policy,
 * rebuilds the endpoint from legacy communication fields, and applies a default policy if none is
 * left. It then remaps the default worker pool and the environment and tenant mappings. When a
 * matching target already exists, its environment and tenant ids that are unknown in the source
 * are kept next to the remapped ones.
 */
using System;
using System.Linq;
using FluentValidation;
using Octopus.Core.Migrator;
using Octopus.Core.Extensions;
using Octopus.Core.Model;
using Octopus.Core.Model.Machines.DeploymentTargets;
using Octopus.Core.Model.Machines.Endpoints;
using Octopus.Core.Validation;
using Octopus.Diagnostics;
using Octopus.Migrator.Core.ImportProcess;
using Octopus.Server.MessageContracts.Features.Spaces;
using Octopus.Shared.Util;

namespace Octopus.Migrator.Core.DocumentImporters
{
    public class DeploymentTargetImporter : ConventionBasedImporter<DeploymentTarget>
    {
        public DeploymentTargetImporter(IDocumentValidator<DeploymentTarget> validator, ISystemLog systemLog)
            : base(systemLog, validator)
        {
        }

        protected override DeploymentTarget Convert(ImportedDocument source, ImportContext context, string? destinationId, DeploymentTarget? existing)
        {
            var spaceId = source.SourceSpaceId;

            var destination = base.Convert(source, context, destinationId, existing);

            // The policy is remapped before the default is applied, so a policy that remaps to
            // null or empty still ends up as "MachinePolicies-1".
            destination.ChangeMachinePolicy(context.IdentityMap.Remap(spaceId, destination.MachinePolicyId)!);

            RemapCommunicationStyle(source, destination);
            SetMissingMachinePolicyToDefault(destination);
            RemapDefaultWorkerPool(context, source.SourceSpaceId, destination);
            // The null-forgiving operator only satisfies the compiler; both remap methods check
            // for a null existing target themselves.
            RemapEnvironmentMappings(context, spaceId, destination, existing!);
            RemapTenantMappings(context, spaceId, destination, existing!);

            return destination;
        }

        static void RemapTenantMappings(
            ImportContext context,
            SpaceId sourceSpaceId,
            DeploymentTarget destination,
            DeploymentTarget? existing
        )
        {
            context.IdentityMap.RemapOptional(sourceSpaceId, destination.TenantIds);
            context.IdentityMap.RemapOptional(sourceSpaceId, destination.TenantTags);

            // Ids on the existing target for which ExistsInSource is false are appended after the
            // remapped ids, so mappings made only in the destination survive a re-import.
            if (existing != null)
            {
                var additions = existing.TenantIds.Where(tenantId => !context.IdentityMap.ExistsInSource(tenantId.Value));
                destination.ChangeTenantIds(destination.TenantIds.Concat(additions).ToList());
            }
        }

        static void RemapEnvironmentMappings(
            ImportContext context,
            SpaceId sourceSpaceId,
            DeploymentTarget destination,
            DeploymentTarget? existing
        )
        {
            context.IdentityMap.RemapOptional(sourceSpaceId, destination.EnvironmentIds);

            if (existing != null)
            {
                // Same merge as for tenants: environment ids unknown in the source are kept from
                // the existing target.
                var additions = existing.EnvironmentIds.Where(environmentId => !context.IdentityMap.ExistsInSource(environmentId.Value));
                destination.ChangeEnvironmentIds(destination.EnvironmentIds.Concat(additions).ToList());
            }
        }

        static void SetMissingMachinePolicyToDefault(DeploymentTarget destination)
        {
            if (string.IsNullOrEmpty(destination.MachinePolicyId))
                destination.ChangeMachinePolicy("MachinePolicies-1");
        }

        static void RemapCommunicationStyle(ImportedDocument source, DeploymentTarget destination)
        {
#pragma warning disable 618,612
            // Only documents that still carry the top-level "CommunicationStyle" field get their
            // endpoint rebuilt; otherwise the endpoint from the base conversion stays as it is.
            if (source.Json.Value<string>("CommunicationStyle") != null)
            {
                var uri = source.Json.Value<string>("Uri")!;
                var thumbprint = source.Json.Value<string>("Thumbprint");
                var squid = source.Json.Value<string>("Squid");

                // TentaclePassive becomes a listening endpoint at the given Uri, and every other
                // style becomes a polling endpoint.
                if (source.Json.Value<string>("CommunicationStyle").ToEnum<Server.MessageContracts.Features.Machines.CommunicationStyle>() == Server.MessageContracts.Features.Machines.CommunicationStyle.TentaclePassive)
                {
                    destination.ChangeEndpoint(new ListeningTentacleEndpoint(uri, thumbprint!));
                }
                else
                {
                    destination.ChangeEndpoint(new PollingTentacleEndpoint(
                        new Uri("poll://" + (squid ?? RandomStringGenerator.Generate(20)).ToLowerInvariant()),
                        thumbprint!
                    ));
                }
            }
#pragma warning restore 618,612
        }

        void RemapDefaultWorkerPool(ImportContext context, SpaceId sourceSpaceId, DeploymentTarget destination)
        {
            // Only endpoints that run on a worker have a default worker pool to remap; all others
            // are left as they are.
            if (destination.Endpoint is Server.Extensibility.Sashimi.Server.Contracts.Runtime.IRunsOnAWorker runsOnAWorker)
                runsOnAWorker.DefaultWorkerPoolId = context.IdentityMap.RemapOptional(sourceSpaceId, runsOnAWorker.DefaultWorkerPoolId);
        }
    }
}
