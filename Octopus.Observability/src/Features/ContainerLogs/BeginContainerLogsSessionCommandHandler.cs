/*
 * Starts a container-log session for one container of a pod on a Kubernetes deployment target.
 * After the live-status access check, it resolves the requested resource first as an applied
 * resource and then as a child resource. It checks the pod and container against the stored
 * manifest and finds the deployment that owns the resource. It then finds the monitor registered
 * for the machine, stores a new session for the current user, and queues a fetch-logs request on
 * that monitor's stream connection. The session id returned to the caller is the same one sent in
 * the request.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Octopus.Core.Extensions;
using Octopus.Core.Features.Kubernetes;
using Octopus.Core.Features.Kubernetes.ManifestSanitizers;
using Octopus.Core.Grpc.Stream;
using Octopus.Core.Model.Observability;
using Octopus.Core.Model.Users;
using Octopus.Core.Persistence;
using Octopus.Core.Security.Permissions;
using Octopus.Core.Security.Restrictions.ModelRestrictionMap.Observability;
using Octopus.Observability.Features.Monitor;
using Octopus.Observability.Features.Session;
using Octopus.Observability.MessageContracts;
using Octopus.Observability.MessageContracts.Features.ContainerLogs;
using Octopus.Observability.MessageContracts.Features.Kubernetes;
using Octopus.Observability.Models;
using Octopus.Observability.Persistence.Repositories;
using Octopus.Server.Extensibility.Authentication.HostServices;
using Octopus.Server.Extensibility.Mediator;
using Octopus.Server.MessageContracts.Features.Kubernetes;
using Octopus.Server.MessageContracts.Features.Observability;
using Octopus.Server.MessageContracts.Features.Projects.Releases.Deployments;
using Octopus.Server.MessageContracts.Features.Users;
using Octopus.Server.MessageContracts.Grpc;
using KubernetesTinyTypes = Octopus.Server.MessageContracts.Features.Kubernetes.KubernetesTinyTypes;
using ApplicationInstanceId = Octopus.Observability.MessageContracts.Features.Kubernetes.ApplicationInstanceId;

namespace Octopus.Observability.Features.ContainerLogs;

/// <summary>
/// Takes all its dependencies through the primary constructor; the handler keeps no state of its
/// own between calls.
/// </summary>
public class BeginContainerLogsSessionCommandHandler(
    IOctopusPrincipalInternal octopusPrincipal,
    IAccessChecker<ViewLiveStatusRequest> accessChecker,
    ApplicationInstanceRepository applicationInstanceRepository,
    AppliedKubernetesMonitoredResourceRepository appliedKubernetesMonitoredResourceRepository,
    ChildKubernetesMonitoredResourceRepository childKubernetesMonitoredResourceRepository,
    IManifestRepository manifestRepository,
    IReadOnlyDocumentStore<KubernetesMonitor, KubernetesMonitorId> kubernetesMonitorStore,
    IKubernetesSessionRepository<ContainerLogsSession, ContainerLogSessionId> sessionRepository,
    IStreamConnectionManager<FetchContainerLogsResponse, FetchContainerLogsRequest> streamConnectionManager,
    KubernetesDesiredResourceRepository kubernetesDesiredResourceRepository)
    : IHandleCommand<BeginContainerLogsSessionCommand, BeginContainerLogsSessionResponse>
{
    /// <summary>
    /// Order matters: access check, application instance, resource details, monitor, session store,
    /// then queueing the request; a failure at any step throws and skips the rest.
    /// </summary>
    public async Task<BeginContainerLogsSessionResponse> Handle(
        BeginContainerLogsSessionCommand command,
        CancellationToken cancellationToken)
    {
        // Runs before any repository read, so a caller without live-status rights gets no lookups
        // done on their behalf.
        accessChecker.AssertCanView(
            new ViewLiveStatusRequest(
                command.SpaceId,
                command.ProjectId,
                command.EnvironmentId,
                command.TenantId));

        // The instance's Id scopes every later resource lookup, so resources from another project,
        // environment or tenant are not found.
        var applicationInstance = await applicationInstanceRepository.Get(
            command.SpaceId,
            command.ProjectId,
            command.EnvironmentId,
            command.TenantId,
            cancellationToken);

        var resourceDetails =
            await GetResourceDetails(command, applicationInstance.Id, cancellationToken);

        // SingleOrDefaultAsync throws if more than one monitor has this MachineId; no match
        // becomes a not-found exception naming the deployment target.
        var kubernetesMonitor =
            await kubernetesMonitorStore.Query()
                .SingleOrDefaultAsync(a => a.MachineId == command.MachineId, cancellationToken)
            ?? throw KubernetesMonitorNotFoundException.ForDeploymentTarget(command.MachineId);

        // A fresh random GUID per call, so two calls for the same container get two separate
        // sessions.
        var sessionId = new ContainerLogSessionId(Guid.NewGuid());
        var session = new ContainerLogsSession(
            sessionId,
            ((IOctopusPrincipal) octopusPrincipal).Id.ToUserId(),
            kubernetesMonitor.InstallationId,
            resourceDetails.DeploymentId);

        // The session is stored before the request is queued, so it already exists in the
        // repository by the time the request goes out.
        await sessionRepository.Store(session, cancellationToken);

        try
        {
            // The connection is addressed by the monitor's installation id, while ClusterId
            // carries the machine id; the namespace comes from the resolved resource, not from the
            // command.
            await streamConnectionManager.QueueMessage(
                StreamConnectionId.FromKubernetesMonitorInstallationId(kubernetesMonitor.InstallationId),
                new FetchContainerLogsRequest
                {
                    ContainerName = command.ContainerName,
                    PodName = command.PodName,
                    ShowPreviousContainer = command.ShowPreviousContainer,
                    Namespace = resourceDetails.KubernetesNamespace.ToString(),
                    SessionId = new SessionId
                    {
                        Value = session.SessionId.ToString()
                    },
                    ClusterId = new ClusterId
                    {
                        Value = command.MachineId.Value
                    }
                },
                cancellationToken);
        }
        catch (StreamConnectionNotFoundException ex)
        {
            // Converts a missing stream connection into a monitor-specific exception and keeps the
            // original as its inner exception.
            throw KubernetesMonitorConnectionNotFoundException.ForKubernetesMonitor(
                kubernetesMonitor.InstallationId,
                ex);
        }

        return new BeginContainerLogsSessionResponse(session.SessionId);
    }

    /// <summary>
    /// The command's single resource id is read two ways: as a desired resource id for applied
    /// resources, then as a monitored resource id for child resources.
    /// </summary>
    async Task<(KubernetesTinyTypes.KubernetesNamespace KubernetesNamespace, DeploymentId DeploymentId)> GetResourceDetails(
        BeginContainerLogsSessionCommand command,
        ApplicationInstanceId applicationInstanceId,
        CancellationToken cancellationToken)
    {
        var resourceDetails =
            await GetResourceDetailsForAppliedResource(command, applicationInstanceId, cancellationToken);
        // Only a null result falls through to the child lookup; any exception from the applied
        // path propagates instead of falling back.
        if (resourceDetails != null)
        {
            return resourceDetails.Value;
        }

        return await GetResourceDetailsForChildResource(command, applicationInstanceId, cancellationToken);
    }

    async Task<(KubernetesTinyTypes.KubernetesNamespace KubernetesNamespace, DeploymentId DeploymentId)?>
        GetResourceDetailsForAppliedResource(
            BeginContainerLogsSessionCommand command,
            ApplicationInstanceId applicationInstanceId,
            CancellationToken cancellationToken)
    {
        // A null result here means the id is not an applied resource for this instance and
        // machine.
        var resource = await appliedKubernetesMonitoredResourceRepository.TryGet(
            applicationInstanceId,
            command.MachineId.ToResourceSourceId(),
            command.DesiredOrKubernetesMonitoredResourceId.ToDesiredResourceId(),
            cancellationToken);

        if (resource == null)
        {
            return null;
        }

        // Only present resources carry a manifest key; any other resource type reaches the
        // exception below instead of being treated as absent.
        if (resource is PresentKubernetesMonitoredResource presentResource)
        {
            var manifest =
                await manifestRepository.TryGetManifest(presentResource.GetManifestAttachmentKey(), cancellationToken);

            // The pod name, container and restart count are checked against the manifest before
            // the namespace on the resource record is checked.
            ValidateResourceDetails(
                command.PodName,
                command.ContainerName,
                manifest,
                command.ShowPreviousContainer);

            if (presentResource.KubernetesNamespace == null)
            {
                throw new InvalidOperationException("Expected resource to have a namespace");
            }

            // The deployment id comes from the desired resource that the present resource points
            // to.
            var desiredResource = await kubernetesDesiredResourceRepository.Get(
                applicationInstanceId,
                presentResource.DesiredResourceId,
                cancellationToken);

            return (presentResource.KubernetesNamespace, desiredResource.DeploymentId);
        }

        throw new InvalidOperationException(
            $"Expected resource to be PresentKubernetesMonitoredResource but was {resource.GetType().Name}");
    }

    async Task<(KubernetesTinyTypes.KubernetesNamespace KubernetesNamespace, DeploymentId DeploymentId)>
        GetResourceDetailsForChildResource(
            BeginContainerLogsSessionCommand command,
            ApplicationInstanceId applicationInstanceId,
            CancellationToken cancellationToken)
    {
        // Unlike the applied lookup, this uses Get, so no null check follows.
        var resource = await childKubernetesMonitoredResourceRepository.Get(
            applicationInstanceId,
            command.MachineId.ToResourceSourceId(),
            command.DesiredOrKubernetesMonitoredResourceId.ToKubernetesMonitoredResourceId(),
            cancellationToken);

        var manifest =
            await manifestRepository.TryGetManifest(resource.GetManifestAttachmentKey(), cancellationToken);

        ValidateResourceDetails(command.PodName, command.ContainerName, manifest, command.ShowPreviousContainer);

        if (resource.KubernetesNamespace == null)
        {
            throw new InvalidOperationException("Expected resource to have a namespace");
        }

        // A child resource has no desired resource of its own, so the deployment is taken from its
        // root parent's applied resource.
        var desiredResource = await GetDesiredResource(
            resource.ApplicationInstanceId,
            resource.ResourceSourceId,
            resource.RootParentResourceId,
            cancellationToken);

        return (resource.KubernetesNamespace, desiredResource.DeploymentId);
    }

    /// <summary>
    /// Throws if the manifest is missing or disagrees with the request; returns nothing when
    /// everything matches.
    /// </summary>
    void ValidateResourceDetails(
        string requestPodName,
        string requestContainerName,
        KubernetesTinyTypes.ManifestWithSensitiveValues? manifest,
        bool showPreviousContainer = false)
    {
        if (manifest == null)
        {
            throw new InvalidOperationException("Failed to find manifest for resource");
        }

        // Splits the stored manifest into the pod's name and namespace and the list of its
        // containers.
        var (resourceDetails, containers) = ManifestParser.ParsePodManifest(manifest);

        if (resourceDetails.Namespace == null)
        {
            throw new InvalidOperationException("Expected resource to have a namespace");
        }

        // The comparison is an exact, case-sensitive string match, so "Web" and "web" do not
        // match.
        if (requestPodName != resourceDetails.Name)
        {
            throw new InvalidOperationException(
                $"Requested pod name {requestPodName} does not match the pod name in the manifest {resourceDetails.Name}");
        }

        // Takes the first container whose name matches; a container name absent from the manifest
        // throws below.
        var container = containers.FirstOrDefault(c => c.Name == requestContainerName);
        if (container == null)
        {
            throw new InvalidOperationException(
                $"Requested container name {requestContainerName} does not match any of the container names in the manifest");
        }

        // Example: ShowPreviousContainer true with RestartCount 0 throws, since there is no
        // earlier run; with RestartCount 2 it passes.
        if (showPreviousContainer && container.RestartCount == 0)
        {
            throw new InvalidOperationException(
                $"No logs available for previous container. Container '{requestContainerName}' in pod '{requestPodName}' has not been restarted.");
        }
    }

    /// <summary>
    /// Finds the present applied resource for the root parent id, then loads its desired resource
    /// to reach the deployment.
    /// </summary>
    async Task<KubernetesDesiredResource> GetDesiredResource(
        ApplicationInstanceId applicationInstanceId,
        ResourceSourceId resourceSourceId,
        KubernetesMonitoredResourceId rootParentResourceId,
        CancellationToken cancellationToken)
    {
        // A missing or non-present root parent throws rather than returning null.
        var resource =
            await appliedKubernetesMonitoredResourceRepository
                .TryGetPresentResource(applicationInstanceId, resourceSourceId, rootParentResourceId,
                    cancellationToken)
            ?? throw new InvalidOperationException("Failed to find root parent resource");

        return await kubernetesDesiredResourceRepository.Get(
            applicationInstanceId,
            resource.DesiredResourceId,
            cancellationToken);
    }
}
