/*
 * Pushes stored desired Kubernetes resources for one machine to a Kubernetes monitor installation
 * over its gRPC stream. Resources are read for the space and the machine's resource source,
 * grouped by application instance and deployment, and each resource's manifest is loaded from the
 * attachment store. Each group becomes one UpdateDesiredResourcesCommand, salted from its
 * application instance, and is queued on this node. Groups are produced lazily, so each one is
 * loaded and queued before the next is built. An InvalidOperationException stops the remaining
 * groups, is logged, and the handler still returns an empty response.
 */
using System.Runtime.CompilerServices;
using Octopus.Core.Features.Kubernetes;
using Octopus.Core.Features.Kubernetes.ManifestSanitizers;
using Octopus.Core.Grpc.Stream;
using Octopus.Observability.Mappers;
using Octopus.Observability.MessageContracts;
using Octopus.Observability.MessageContracts.Features.Kubernetes;
using Octopus.Observability.Models;
using Octopus.Observability.Persistence.Repositories;
using Octopus.Server.Extensibility.Mediator;
using Octopus.Server.MessageContracts.Features.Machines;
using Octopus.Server.MessageContracts.Features.Observability;
using Serilog;
using DesiredResource = Octopus.Observability.MessageContracts.DesiredResource;

namespace Octopus.Observability.Features.LiveStatus;

public class RehydrateDesiredResourcesCommandHandler(
    ILogger logger,
    KubernetesDesiredResourceRepository kubernetesDesiredResourceRepository,
    IStreamConnectionManager<ClientToServerStream, ServerToClientStream> streamConnectionManager,
    ApplicationInstanceRepository applicationInstanceRepository,
    IAttachmentStoreManifestRepository manifestRepository)
    : IHandleCommand<RehydrateDesiredResourcesCommand, RehydrateDesiredResourcesResponse>
{
    public async Task<RehydrateDesiredResourcesResponse> Handle(RehydrateDesiredResourcesCommand command, CancellationToken cancellationToken)
    {
        try
        {
            // The async stream builds each command only when it is asked for. Groups queued before
            // an exception stay queued, and later groups are skipped.
            await foreach (var updateCommand in LoadDesiredResourcesIntoGrpcCommands(command.SpaceId, command.MachineId, cancellationToken))
            {
                await SendGrpcMessage(command.KubernetesMonitorInstallationId, updateCommand, cancellationToken);
            }
        }
        catch (InvalidOperationException ex)
        {
            // Any InvalidOperationException thrown while loading or queuing ends up here, not only
            // one from the stream. It is logged and not rethrown, so the caller cannot tell from
            // the response whether anything was sent.
            logger.Error(ex, "Failed to send updated resources to KubernetesMonitor ({KubernetesMonitorInstallationId}) due to missing grpc connection",
                command.KubernetesMonitorInstallationId);
        }

        return new RehydrateDesiredResourcesResponse();
    }

    async IAsyncEnumerable<UpdateDesiredResourcesCommand> LoadDesiredResourcesIntoGrpcCommands(
        Server.MessageContracts.Features.Spaces.SpaceId spaceId,
        MachineId machineId,
        [EnumeratorCancellation] CancellationToken cancellationToken
    )
    {
        // The anonymous-type key compares both properties by value. Two resources with the same
        // application instance but different deployments form two groups, and so two commands.
        var desiredResourcesGroups = (await kubernetesDesiredResourceRepository.GetAllInSpaceForResourceSource(spaceId, machineId.ToResourceSourceId(), cancellationToken))
            .GroupBy(r => new
            {
                r.ApplicationInstanceId,
                r.DeploymentId
            });

        foreach (var desiredResources in desiredResourcesGroups)
        {
            var applicationInstanceId = desiredResources.Key.ApplicationInstanceId;
            var newReleaseDeploymentId = desiredResources.Key.DeploymentId;

            // The application instance is fetched once per group. An instance with resources from
            // two deployments is therefore read twice.
            var applicationInstance = await applicationInstanceRepository.Get(applicationInstanceId, cancellationToken);

            var grpcDesiredResources = await LoadManifestsIntoGrpcResources(desiredResources, cancellationToken);

            // The salt comes from the instance's project, environment and tenant, and the mapper
            // receives it together with the manifests.
            var salt = ManifestValueHash.GenerateSalt(applicationInstance.ProjectId, applicationInstance.EnvironmentId, applicationInstance.TenantId);
            var updateDesiredResourcesCommand = UpdateDesiredResourcesCommandMapper.MapCommand(applicationInstanceId, machineId, newReleaseDeploymentId, grpcDesiredResources, salt);
            yield return updateDesiredResourcesCommand;
        }
    }

    /// <summary>
    /// Fetches manifests one at a time, awaiting each lookup, and keeps the input order. There is
    /// one attachment lookup per resource.
    /// </summary>
    async Task<List<DesiredResource>> LoadManifestsIntoGrpcResources(IEnumerable<KubernetesDesiredResource> resources, CancellationToken cancellationToken)
    {
        var grpcDesiredResources = new List<DesiredResource>();
        foreach (var desiredResource in resources)
        {
            var manifest = await manifestRepository.TryGetManifest(desiredResource.GetManifestAttachmentKey(), cancellationToken);
            // A missing manifest does not drop the resource. It is logged and still mapped, with
            // an empty string as its manifest.
            if (manifest is null)
            {
                logger.Error(
                    "Failed to load desired manifest for {ResourceName} in {ResourceNamespace} ({ResourceId}) that is a part of {ApplicationInstanceId}",
                    desiredResource.Name, desiredResource.KubernetesNamespace, desiredResource.Id, desiredResource.ApplicationInstanceId);
            }

            grpcDesiredResources.Add(UpdateDesiredResourcesCommandMapper.MapResource(desiredResource, manifest?.Value ?? string.Empty));
        }

        return grpcDesiredResources;
    }

    async Task SendGrpcMessage(KubernetesMonitorInstallationId installationId, UpdateDesiredResourcesCommand command, CancellationToken cancellationToken)
    {
        // The connection id is derived from the installation id, and the command is wrapped as the
        // UpdateDesiredResourcesCommand case of a ServerToClientStream message.
        await streamConnectionManager.QueueMessageOnThisNode(
            Server.MessageContracts.Grpc.StreamConnectionId.FromKubernetesMonitorInstallationId(installationId),
            new ServerToClientStream
            {
                UpdateDesiredResourcesCommand = command
            },
            cancellationToken);
    }
}
