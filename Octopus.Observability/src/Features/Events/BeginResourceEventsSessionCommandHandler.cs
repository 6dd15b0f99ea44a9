/*
 * Starts a session that streams Kubernetes events for one monitored resource through the
 * Kubernetes monitor on a given machine. Handle first checks that the caller may view live status
 * for the space, project, environment and tenant, then loads the application instance. It then
 * resolves the resource's kind, namespace, name and deployment, finds the monitor for the machine,
 * stores a new session and queues a FetchEventsRequest on that monitor's stream connection. The
 * resource id in the command is tried first as an applied resource and then as a child resource; a
 * child takes its deployment from its root parent's desired resource.
 */
using System.Threading.Tasks;
using Octopus.Core.Extensions;
using Octopus.Core.Grpc.Stream;
using Octopus.Core.Model.Kubernetes;
using Octopus.Core.Model.Observability;
using Octopus.Core.Model.Users;
using Octopus.Core.Security.Permissions;
using Octopus.Core.Security.Restrictions;
using Octopus.Core.Security.Restrictions.ModelRestrictionMap.Observability;
using Octopus.Observability.Models;
using Octopus.Observability.MessageContracts;
using Octopus.Observability.MessageContracts.Features.Events;
using Octopus.Observability.MessageContracts.Features.Kubernetes;
using Octopus.Observability.Persistence.Repositories;
using Octopus.Core.Persistence;
using Octopus.Server.Extensibility.Mediator;
using Octopus.Observability.Features.Monitor;
using Octopus.Observability.Features.Session;
using Octopus.Server.MessageContracts.Features.Kubernetes.KubernetesTinyTypes;
using Octopus.Server.MessageContracts.Features.Observability;
using Octopus.Server.MessageContracts.Features.Projects.Releases.Deployments;
using Octopus.Server.MessageContracts.Grpc;
using Octopus.Server.MessageContracts.Features.Users;
using ApplicationInstanceId = Octopus.Observability.MessageContracts.Features.Kubernetes.ApplicationInstanceId;
using DesiredResourceId = Octopus.Observability.MessageContracts.Features.Kubernetes.DesiredResourceId;
using GroupVersionKind = Octopus.Observability.Models.GroupVersionKind;

namespace Octopus.Observability.Features.Events;

public class BeginResourceEventsSessionCommandHandler : IHandleCommand<BeginResourceEventsSessionCommand, BeginResourceEventsSessionResponse>
{
    readonly IOctopusPrincipalInternal octopusPrincipal;
    readonly IAccessChecker<ViewLiveStatusRequest> accessChecker;
    readonly ApplicationInstanceRepository applicationInstanceRepository;
    readonly AppliedKubernetesMonitoredResourceRepository appliedKubernetesMonitoredResourceRepository;
    readonly ChildKubernetesMonitoredResourceRepository childKubernetesMonitoredResourceRepository;
    readonly IReadOnlyDocumentStore<KubernetesMonitor, KubernetesMonitorId> kubernetesMonitorStore;
    /// <summary>
    /// Connections are keyed by monitor installation id, and FetchEventsRequest is the message type
    /// queued onto them.
    /// </summary>
    readonly IStreamConnectionManager<FetchEventsResponse, FetchEventsRequest> streamConnectionManager;
    readonly IKubernetesSessionRepository<ResourceEventsSession, ResourceEventsSessionId> sessionRepository;
    readonly KubernetesDesiredResourceRepository kubernetesDesiredResourceRepository;

    public BeginResourceEventsSessionCommandHandler(
        IOctopusPrincipalInternal octopusPrincipal,
        IAccessChecker<ViewLiveStatusRequest> accessChecker,
        ApplicationInstanceRepository applicationInstanceRepository,
        AppliedKubernetesMonitoredResourceRepository appliedKubernetesMonitoredResourceRepository,
        ChildKubernetesMonitoredResourceRepository childKubernetesMonitoredResourceRepository,
        IReadOnlyDocumentStore<KubernetesMonitor, KubernetesMonitorId> kubernetesMonitorStore,
        IStreamConnectionManager<FetchEventsResponse, FetchEventsRequest> streamConnectionManager,
        IKubernetesSessionRepository<ResourceEventsSession, ResourceEventsSessionId> sessionRepository,
        KubernetesDesiredResourceRepository kubernetesDesiredResourceRepository)
    {
        this.octopusPrincipal = octopusPrincipal;
        this.accessChecker = accessChecker;
        this.applicationInstanceRepository = applicationInstanceRepository;
        this.appliedKubernetesMonitoredResourceRepository = appliedKubernetesMonitoredResourceRepository;
        this.childKubernetesMonitoredResourceRepository = childKubernetesMonitoredResourceRepository;
        this.kubernetesMonitorStore = kubernetesMonitorStore;
        this.streamConnectionManager = streamConnectionManager;
        this.sessionRepository = sessionRepository;
        this.kubernetesDesiredResourceRepository = kubernetesDesiredResourceRepository;
    }

    public async Task<BeginResourceEventsSessionResponse> Handle(BeginResourceEventsSessionCommand command, CancellationToken cancellationToken)
    {
        // The permission check runs before any repository read and is scoped by the same four ids
        // that then select the application instance.
        accessChecker.AssertCanView(new ViewLiveStatusRequest(command.SpaceId, command.ProjectId, command.EnvironmentId, command.TenantId));

        var applicationInstance = await applicationInstanceRepository.Get(command.SpaceId, command.ProjectId, command.EnvironmentId, command.TenantId, cancellationToken);
        var resourceDetails = await GetResourceDetails(command, applicationInstance.Id, cancellationToken);

        // The monitor is matched by the command's machine id; when no monitor has that machine id
        // the result is null and the next block throws.
        var kubernetesMonitor = await kubernetesMonitorStore.Query()
            .SingleOrDefaultAsync(a => a.MachineId == command.MachineId, cancellationToken);

        if (kubernetesMonitor is null)
        {
            throw KubernetesMonitorNotFoundException.ForDeploymentTarget(command.MachineId);
        }

        // A fresh random id is created for every call; the same value is stored with the session,
        // sent as a string in the request's SessionId, and returned to the caller.
        var sessionId = new ResourceEventsSessionId(Guid.NewGuid());
        // The session records the requesting user, the monitor installation it was routed to, and
        // the deployment of the resource.
        var session = new ResourceEventsSession(sessionId, octopusPrincipal.Id.ToUserId(), kubernetesMonitor.InstallationId, resourceDetails.ResourceDeploymentId);
        await sessionRepository.Store(session, cancellationToken);

        try
        {
            // The stream is addressed by the monitor's installation id, while the machine id
            // travels in ClusterId. A null namespace is sent as an empty string, and only the Kind
            // part of the GroupVersionKind is sent.
            await streamConnectionManager.QueueMessage(StreamConnectionId.FromKubernetesMonitorInstallationId(kubernetesMonitor.InstallationId),
                new FetchEventsRequest
                {
                    SessionId = new SessionId { Value = session.SessionId.ToString() },
                    ClusterId = new ClusterId { Value = command.MachineId.Value },
                    Namespace = resourceDetails.KubernetesNamespace?.Value ?? string.Empty,
                    Kind = resourceDetails.GroupVersionKind.Kind,
                    Name = resourceDetails.ResourceName.Value
                }, cancellationToken);
        }
        catch(StreamConnectionNotFoundException e)
        {
            // A missing stream connection is rethrown as a monitor-connection error for this
            // installation, with the original exception attached.
            throw KubernetesMonitorConnectionNotFoundException.ForKubernetesMonitor(kubernetesMonitor.InstallationId, e);
        }

        return new BeginResourceEventsSessionResponse(session.SessionId);
    }

    /// <summary>
    /// Holds the values the handler needs from a resource: the request uses kind, namespace and
    /// name, and the session uses the deployment id. The namespace is nullable.
    /// </summary>
    record ResourceDetails(
        GroupVersionKind GroupVersionKind,
        KubernetesNamespace? KubernetesNamespace,
        KubernetesResourceName ResourceName,
        DeploymentId ResourceDeploymentId);
        
    /// <summary>
    /// Interprets the command's single resource id in two ways: first as a desired resource id for
    /// an applied resource, and only if that finds nothing, as a monitored resource id for a child
    /// resource.
    /// </summary>
    async Task<ResourceDetails> GetResourceDetails(BeginResourceEventsSessionCommand command, ApplicationInstanceId applicationInstanceId, CancellationToken cancellationToken)
    {
        // The machine id becomes the resource source id, which scopes both lookups to this target.
        var resource = await GetAppliedResourceDetails(command.DesiredOrKubernetesMonitoredResourceId.ToDesiredResourceId(), applicationInstanceId, command.MachineId.ToResourceSourceId(), cancellationToken);

        if (resource is not null)
        {
            return resource;
        }
        
        return await GetChildResourceDetails(command.DesiredOrKubernetesMonitoredResourceId.ToKubernetesMonitoredResourceId(), applicationInstanceId, command.MachineId.ToResourceSourceId(), cancellationToken);
    }
    
    /// <summary>
    /// Returns null only when no applied resource matches. A matching resource of any type other
    /// than KnownKubernetesMonitoredResource throws instead of letting the caller fall back to the
    /// child lookup.
    /// </summary>
    async Task<ResourceDetails?> GetAppliedResourceDetails(DesiredResourceId desiredResourceId, ApplicationInstanceId applicationInstanceId, ResourceSourceId resourceSourceId, CancellationToken cancellationToken)
    {
        var resource = await appliedKubernetesMonitoredResourceRepository.TryGet(applicationInstanceId, resourceSourceId, desiredResourceId, cancellationToken);
        if (resource is null)
        {
            return null;
        }

        if (resource is KnownKubernetesMonitoredResource known)
        {
            // The deployment id comes from the desired resource that the known resource points to,
            // not from the monitored resource itself.
            var desiredResource = await kubernetesDesiredResourceRepository.Get(applicationInstanceId, known.DesiredResourceId, cancellationToken);
            return new ResourceDetails(known.GroupVersionKind, known.KubernetesNamespace, known.Name, desiredResource.DeploymentId);
        }

        // The exception message names the runtime type that was found.
        throw new InvalidOperationException("Expected resource to be KnownKubernetesMonitoredResource but was " + resource.GetType().Name);
    }
    
    /// <summary>
    /// Kind, namespace and name come from the child resource itself; the deployment comes from the
    /// desired resource behind the child's root parent.
    /// </summary>
    async Task<ResourceDetails> GetChildResourceDetails(KubernetesMonitoredResourceId resourceId, ApplicationInstanceId applicationInstanceId, ResourceSourceId resourceSourceId, CancellationToken cancellationToken)
    {
        var resource = await childKubernetesMonitoredResourceRepository.Get(applicationInstanceId, resourceSourceId, resourceId, cancellationToken);
        var resourceParent = await GetDesiredResource(applicationInstanceId, resourceSourceId, resource.RootParentResourceId, cancellationToken);
        return new ResourceDetails(resource.GroupVersionKind, resource.KubernetesNamespace, resource.Name, resourceParent.DeploymentId);
    }

    /// <summary>
    /// Maps a root parent id to its desired resource. The root parent must be found as a present
    /// applied resource under the same application instance and source; otherwise this throws.
    /// </summary>
    async Task<KubernetesDesiredResource> GetDesiredResource(ApplicationInstanceId applicationInstanceId, ResourceSourceId resourceSourceId, KubernetesMonitoredResourceId rootParentResourceId, CancellationToken cancellationToken)
    {
        var resource = await appliedKubernetesMonitoredResourceRepository.TryGetPresentResource(applicationInstanceId, resourceSourceId, rootParentResourceId, cancellationToken);
        if (resource is null)
        {
            throw new InvalidOperationException("Failed to find root parent resource");
        }
        // The desired resource is looked up by the DesiredResourceId carried on the present
        // resource.
        var desiredResource = await kubernetesDesiredResourceRepository.Get(applicationInstanceId, resource.DesiredResourceId, cancellationToken);
        return desiredResource;
    }
}
