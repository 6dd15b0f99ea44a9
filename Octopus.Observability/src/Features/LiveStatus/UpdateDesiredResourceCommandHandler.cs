/*
 * Handles one applied manifest during a deployment. It parses the manifest and stores it as the
 * desired resource for the matching application instance. It then forwards that single resource to
 * the Kubernetes monitor registered for the same space and machine. The desired resource is
 * upserted before the monitor is looked up, so it is stored whether or not a monitor exists or is
 * connected. The response enum tells the caller how far the handler got: no deployment id, invalid
 * manifest, stored only, stored and queued to the monitor, or stored without a connection.
 */
using System;
using Octopus.Core.Features.Kubernetes.ManifestSanitizers;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Octopus.Core.Grpc.Stream;
using Octopus.Core.Model.Observability;
using Octopus.Core.Persistence;
using Octopus.Observability.MessageContracts.Features.Kubernetes;
using Octopus.Observability.MessageContracts;
using Octopus.Observability.Models;
using Octopus.Observability.Persistence.Repositories;
using Octopus.Server.Extensibility.Mediator;
using Octopus.Server.MessageContracts.Features.Kubernetes;
using Octopus.Server.MessageContracts.Features.Kubernetes.KubernetesTinyTypes;
using Octopus.Server.MessageContracts.Features.Observability;
using Octopus.Server.MessageContracts.Grpc;
using Octopus.Core.Features.Kubernetes;
using Octopus.Core.Extensions;
using Octopus.Observability.Mappers;
using Serilog;
using DesiredResource = Octopus.Observability.MessageContracts.DesiredResource;
using GroupVersionKind = Octopus.Observability.Models.GroupVersionKind;

namespace Octopus.Observability.Features.LiveStatus;

/// <summary>
/// During a deployment, this handler is hit to tell the monitor what the live status is going to look like
/// after the deployment. It will update the desired resources and send a grpc message to the monitor to
/// update its tracking.
/// </summary>
public class UpdateDesiredResourceCommandHandler : IHandleCommand<UpdateDesiredResourceCommand, UpdateDesiredResourceResponse>
{
    readonly KubernetesDesiredResourceRepository kubernetesDesiredResourceRepository;
    readonly ApplicationInstanceRepository applicationInstanceRepository;
    readonly ILogger logger;
    readonly IStreamConnectionManager<ClientToServerStream, ServerToClientStream> streamConnectionManager;
    readonly IDocumentStore<KubernetesMonitor, KubernetesMonitorId> kubernetesMonitorDocumentStore;
    readonly AppliedManifestProcessor appliedManifestProcessor;

    public UpdateDesiredResourceCommandHandler(ILogger logger,
        KubernetesDesiredResourceRepository kubernetesDesiredResourceRepository,
        ApplicationInstanceRepository applicationInstanceRepository, IStreamConnectionManager<ClientToServerStream, ServerToClientStream> streamConnectionManager, IDocumentStore<KubernetesMonitor, KubernetesMonitorId> kubernetesMonitorDocumentStore, AppliedManifestProcessor appliedManifestProcessor)
    {
        this.kubernetesDesiredResourceRepository = kubernetesDesiredResourceRepository;
        this.applicationInstanceRepository = applicationInstanceRepository;
        this.logger = logger;
        this.streamConnectionManager = streamConnectionManager;
        this.kubernetesMonitorDocumentStore = kubernetesMonitorDocumentStore;
        this.appliedManifestProcessor = appliedManifestProcessor;
    }

    public async Task<UpdateDesiredResourceResponse> Handle(UpdateDesiredResourceCommand command, CancellationToken cancellationToken)
    {
        // A null DeploymentId is answered with RunbooksNotSupported before any parsing or storage
        // happens.
        if (command.DeploymentId == null)
        {
            return new UpdateDesiredResourceResponse(UpdateDesiredResourceResponseResultEnum.RunbooksNotSupported);
        }

        // These are declared outside the try so the tuple returned by the processor stays usable
        // after the catch has ruled out a parse failure.
        KubernetesResourceDetails resourceModel;
        YamlDotNet.RepresentationModel.YamlMappingNode parsedResource;
        try
        {
            // Parsing failures of any kind are swallowed and reported as InvalidManifest, so
            // a bad manifest never fails the deployment; the resource simply goes untracked.
            var result = appliedManifestProcessor.ParseAndProcessManifest(
                command.Manifest,
                command.KubernetesNamespace,
                command.ProjectId,
                command.EnvironmentId,
                command.TenantId);
            (resourceModel, parsedResource) = result;
        }
        catch (Exception ex)
        {
            logger.Warning(ex, "Error parsing manifest, resource will not be tracked by live object status");

            return new UpdateDesiredResourceResponse(UpdateDesiredResourceResponseResultEnum.InvalidManifest);
        }

        // The stored manifest is built by re-serializing the processor's parsed YAML node, not the
        // raw command.Manifest, and then converting the text with ToManifestWithSensitiveValues.
        var sanitizedManifest = YamlSerializers.ObservabilityYamlSerializer().Serialize(parsedResource).ToManifestWithSensitiveValues();

        // The resource model deconstructs into name, namespace, group, version and kind, in that
        // order.
        var (resourceName, resourceNamespace, resourceGroup, resourceVersion, resourceKind) = resourceModel;

        // The application instance is looked up by space, project, tenant and environment, and
        // created if absent, so the first deployment of a combination still has an instance to
        // attach to.
        var applicationInstance = await applicationInstanceRepository.GetOrCreateImmediately(command.SpaceId, command.ProjectId, command.TenantId, command.EnvironmentId, cancellationToken);

        // The upsert stores the resource under the machine's resource source id, together with
        // this deployment id and the sanitized manifest. Its Id is returned in every response from
        // here on.
        var resource = await kubernetesDesiredResourceRepository.UpsertImmediately(
            resourceName.ToKubernetesResourceName(),
            resourceNamespace.ToKubernetesNamespace(),
            new GroupVersionKind(resourceGroup, resourceVersion, resourceKind),
            applicationInstance.Id,
            command.MachineId.ToResourceSourceId(),
            command.DeploymentId,
            sanitizedManifest,
            cancellationToken);

        var updatedResource = new UpdatedResource(applicationInstance.Id, resource.Id);

        // FirstOrDefault means that if several monitors match the space and machine, only the
        // first one returned receives the update.
        var cluster = await kubernetesMonitorDocumentStore.Query()
            .Where(l => l.SpaceId == command.SpaceId && l.MachineId == command.MachineId)
            .FirstOrDefaultAsync(cancellationToken);

        // With no monitor registered, the stored resource is still reported back through
        // ResourceUpdated.
        if (cluster == null)
            return new UpdateDesiredResourceResponse(UpdateDesiredResourceResponseResultEnum.ResourceUpdated)
            {
                UpdatedResource = updatedResource
            };

        // The command carries a list holding only this one mapped resource, built from the same
        // sanitized manifest that was stored.
        var resources = new List<DesiredResource>
        {
            UpdateDesiredResourcesCommandMapper.MapResource(resource.Id, resourceModel, sanitizedManifest.Value)
        };

        // The salt is derived from the same project, environment and tenant values that were
        // passed to the manifest processor.
        var hashSalt = ManifestValueHash.GenerateSalt(command.ProjectId, command.EnvironmentId, command.TenantId);

        var sendUpdateCommand = UpdateDesiredResourcesCommandMapper.MapCommand(applicationInstance.Id, command.MachineId, command.DeploymentId, resources, hashSalt);

        // Only StreamConnectionNotFoundException becomes NoConnectionToKubernetesMonitor. Any
        // other exception propagates, even though the desired resource is already stored.
        try
        {
            await SendGrpcMessage(cluster.InstallationId, sendUpdateCommand, cancellationToken);

            return new UpdateDesiredResourceResponse(UpdateDesiredResourceResponseResultEnum.ResourceUpdatedAndSentToKubernetesMonitor)
            {
                UpdatedResource = updatedResource
            };
        }
        catch (StreamConnectionNotFoundException streamConnectionNotFoundException)
        {
            logger.Warning(streamConnectionNotFoundException, "Failed to send update resources command to Kubernetes Monitor due to missing grpc connection");
            return new UpdateDesiredResourceResponse(UpdateDesiredResourceResponseResultEnum.NoConnectionToKubernetesMonitor)
            {
                UpdatedResource = updatedResource
            };
        }
    }

    async Task SendGrpcMessage(KubernetesMonitorInstallationId installationId,
        UpdateDesiredResourcesCommand command,
        CancellationToken cancellationToken)
    {
        // The command is queued on the stream identified by the monitor's installation id, wrapped
        // in a ServerToClientStream whose UpdateDesiredResourcesCommand is set.
        await streamConnectionManager.QueueMessage(StreamConnectionId.FromKubernetesMonitorInstallationId(installationId), new ServerToClientStream { UpdateDesiredResourcesCommand = command },
            cancellationToken);
    }
}
