/*
 * Starts a live Kubernetes event session for one monitored resource and asks the cluster's monitor
 * to begin sending that resource's events. Handle checks live-status view access first. It then
 * loads the application instance and resolves the resource's kind, namespace, name and deployment,
 * trying an applied resource first and falling back to a child resource. Next it finds the
 * machine's Kubernetes monitor, creates a session bound to the current user and that monitor's
 * installation, and queues a FetchEventsRequest on the monitor's stream connection. The session is
 * created before the request is queued because the request carries the new session id.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Octopus.Core.Extensions;
using Octopus.Core.Grpc.Stream;
using Octopus.Core.Model.Observability;
using Octopus.Core.Model.Users;
using Octopus.Core.Persistence;
using Octopus.Core.Security.Permissions;
using Octopus.Core.Security.Restrictions.ModelRestrictionMap.Observability;
using Octopus.Observability.Models;
using Octopus.Observability.MessageContracts;
using Octopus.Observability.MessageContracts.Features.Events;
using Octopus.Observability.MessageContracts.Features.Kubernetes;
using Octopus.Observability.Persistence.Repositories;
using Octopus.Server.Extensibility.Authentication.HostServices;
using Octopus.Server.Extensibility.Mediator;
using Octopus.Server.MessageContracts.Features.Kubernetes.KubernetesTinyTypes;
using Octopus.Server.MessageContracts.Features.Machines;
using Octopus.Server.MessageContracts.Features.Observability;
using Octopus.Server.MessageContracts.Features.Projects.Releases.Deployments;
using Octopus.Server.MessageContracts.Features.Users;
using Octopus.TinyTypes;
using MachineId = Octopus.Server.MessageContracts.Features.Machines.MachineId;

namespace Octopus.Observability.Features.Events
{
    public class BeginEventSessionCommandHandler : IHandleCommand<BeginEventSessionCommand, BeginEventSessionResponse>
    {
        readonly IOctopusPrincipalInternal octopusPrincipal;
        readonly IAccessChecker<ViewLiveStatusRequest> accessChecker;
        readonly ApplicationInstanceRepository applicationInstanceRepository;
        readonly AppliedKubernetesMonitoredResourceRepository appliedKubernetesMonitoredResourceRepository;
        readonly ChildKubernetesMonitoredResourceRepository childKubernetesMonitoredResourceRepository;
        readonly IReadOnlyDocumentStore<KubernetesMonitor, KubernetesMonitorId> kubernetesMonitorStore;
        readonly IStreamConnectionManager<FetchEventsResponse, FetchEventsRequest> streamConnectionManager;
        readonly EventSessionManager eventSessionManager;
        readonly DesiredResourceRepository desiredResourceRepository;

        public BeginEventSessionCommandHandler(
            IOctopusPrincipalInternal octopusPrincipal,
            IAccessChecker<ViewLiveStatusRequest> accessChecker,
            ApplicationInstanceRepository applicationInstanceRepository,
            AppliedKubernetesMonitoredResourceRepository appliedKubernetesMonitoredResourceRepository,
            ChildKubernetesMonitoredResourceRepository childKubernetesMonitoredResourceRepository,
            IReadOnlyDocumentStore<KubernetesMonitor, KubernetesMonitorId> kubernetesMonitorStore,
            IStreamConnectionManager<FetchEventsResponse, FetchEventsRequest> streamConnectionManager,
            EventSessionManager eventSessionManager,
            DesiredResourceRepository desiredResourceRepository)
        {
            this.octopusPrincipal = octopusPrincipal;
            this.accessChecker = accessChecker;
            this.applicationInstanceRepository = applicationInstanceRepository;
            this.appliedKubernetesMonitoredResourceRepository = appliedKubernetesMonitoredResourceRepository;
            this.childKubernetesMonitoredResourceRepository = childKubernetesMonitoredResourceRepository;
            this.kubernetesMonitorStore = kubernetesMonitorStore;
            this.streamConnectionManager = streamConnectionManager;
            this.eventSessionManager = eventSessionManager;
            this.desiredResourceRepository = desiredResourceRepository;
        }
        
        /// <summary>
        /// Returns only the new session id; the events themselves arrive later on the stream
        /// connection and are not gathered here.
        /// </summary>
        public async Task<BeginEventSessionResponse> Handle(BeginEventSessionCommand command, CancellationToken cancellationToken)
        {
            // The access check comes ahead of every repository lookup, so the caller's rights are
            // evaluated before any resource data is read.
            accessChecker.AssertCanView(new ViewLiveStatusRequest(command.SpaceId, command.ProjectId, command.EnvironmentId, command.TenantId));

            var applicationInstance = await applicationInstanceRepository.Get(command.SpaceId, command.ProjectId, command.EnvironmentId, command.TenantId, cancellationToken);
            // Resource lookups are scoped by the application instance id, so the application
            // instance has to be resolved first.
            var resourceDetails = await GetResourceDetails(command, applicationInstance.Id, cancellationToken);

            // A machine with no monitor record ends the command with a not-found exception for
            // that deployment target, and no session is created.
            var kubernetesMonitor = await kubernetesMonitorStore.Query()
                .SingleOrDefaultAsync(a => a.MachineId == command.MachineId, cancellationToken) ?? throw Monitor.KubernetesMonitorNotFoundException.ForDeploymentTarget(command.MachineId);

            // The session keeps the user id and monitor installation id so later callers can be
            // matched against them. It also keeps the deployment id that the resource resolved to.
            var eventSession = eventSessionManager.CreateSession(((IOctopusPrincipal)octopusPrincipal).Id.ToUserId(), kubernetesMonitor.InstallationId,resourceDetails.ResourceDeploymentId);
            
            // The request is routed by the monitor installation id, and ClusterId is filled from
            // the machine id. A resource with no namespace is sent with an empty string instead of
            // null, for example a KubernetesNamespace of null becomes "".
            await streamConnectionManager.QueueMessage(
                StreamConnectionId.FromKubernetesMonitorInstallationId(kubernetesMonitor.InstallationId),
                new FetchEventsRequest
                {
                    SessionId = new SessionId { Value = eventSession.SessionId.ToString() },
                    ClusterId = new ClusterId { Value = command.MachineId.Value },
                    Namespace = resourceDetails.KubernetesNamespace?.Value ?? string.Empty,
                    Kind = resourceDetails.GroupVersionKind.Kind,
                    Name = resourceDetails.ResourceName.Value
                },
                cancellationToken);

            return new BeginEventSessionResponse(eventSession.SessionId);
        }

        /// <summary>
        /// The single id on the command is read two ways. It is first treated as a desired resource
        /// id. Only if no applied resource is found is it treated as a monitored resource id for a
        /// child lookup, which uses Get rather than TryGet.
        /// </summary>
        async Task<ResourceDetails> GetResourceDetails(BeginEventSessionCommand command, ApplicationInstanceId applicationInstanceId, CancellationToken cancellationToken)
        {
            var appliedResourceDetails = await GetAppliedResourceDetails(command.DesiredOrKubernetesMonitoredResourceId.ToDesiredResourceId(), applicationInstanceId, command.MachineId, cancellationToken);
            return appliedResourceDetails ?? await GetChildResourceDetails(command.DesiredOrKubernetesMonitoredResourceId.ToKubernetesMonitoredResourceId(), applicationInstanceId, command.MachineId, cancellationToken);
        }

        /// <summary>
        /// Returns null only when no applied resource exists for this instance, machine and id. A
        /// found resource that is not a KnownKubernetesMonitoredResource throws instead of falling
        /// through to the child lookup.
        /// </summary>
        async Task<ResourceDetails> GetAppliedResourceDetails(DesiredResourceId desiredResourceId, ApplicationInstanceId applicationInstanceId, MachineId machineId, CancellationToken cancellationToken)
        {
            var appliedResource = await appliedKubernetesMonitoredResourceRepository.TryGet(applicationInstanceId, machineId, desiredResourceId, cancellationToken);
            if (appliedResource is null)
            {
                return null;
            }
            switch (appliedResource) 
            {
                case KnownKubernetesMonitoredResource known:
                    // The deployment id comes from the desired resource that the known resource
                    // points to, not from the applied resource itself.
                    var desiredResource = await desiredResourceRepository.Get(known.DesiredResourceId, cancellationToken);
                    return new ResourceDetails(known.GroupVersionKind, known.KubernetesNamespace, known.Name, desiredResource.DeploymentId);
                default:
                    throw new InvalidOperationException($"Expected resource to be KnownKubernetesMonitoredResource but was {appliedResource.GetType().Name}");
            }
        }
        
        /// <summary>
        /// Kind, namespace and name describe the child resource itself. The deployment id is taken
        /// from the desired resource behind the child's root parent, because a child has no desired
        /// resource of its own here.
        /// </summary>
        async Task<ResourceDetails> GetChildResourceDetails(KubernetesMonitoredResourceId resourceId, ApplicationInstanceId applicationInstanceId, MachineId machineId, CancellationToken cancellationToken)
        {
            var resource = await childKubernetesMonitoredResourceRepository.Get(applicationInstanceId, machineId, resourceId, cancellationToken);
            var rootParentId = resource.RootParentResourceId;
            var desiredResource = await GetDesiredResource(applicationInstanceId, machineId, rootParentId, cancellationToken);
            
            return new ResourceDetails(resource.GroupVersionKind, resource.KubernetesNamespace, resource.Name, desiredResource.DeploymentId);
        }

        /// <summary>
        /// Uses TryGetPresentResource for the root parent and turns a missing result into an
        /// InvalidOperationException, so callers never receive a null desired resource from this
        /// method.
        /// </summary>
        async Task<DesiredResource> GetDesiredResource(ApplicationInstanceId applicationInstanceId, MachineId machineId, KubernetesMonitoredResourceId rootParentResourceId, CancellationToken cancellationToken)
        {
            var rootParent = await appliedKubernetesMonitoredResourceRepository.TryGetPresentResource(applicationInstanceId, machineId, rootParentResourceId, cancellationToken);
            if (rootParent is null)
            {
                throw new InvalidOperationException("Failed to find root parent resource");
            }

            return await desiredResourceRepository.Get(rootParent.DesiredResourceId, cancellationToken);
        }

        /// <summary>
        /// Carries exactly what the fetch request needs (kind, namespace, name) plus the deployment
        /// id stored on the session.
        /// </summary>
        record ResourceDetails(GroupVersionKind GroupVersionKind, KubernetesNamespace KubernetesNamespace, KubernetesResourceName ResourceName, DeploymentId ResourceDeploymentId);
    }
}
