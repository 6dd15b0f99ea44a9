/*
 * Starts a container log session for a pod container in a Kubernetes deployment. It checks that
 * the caller may view live status, then works out which monitored resource the command names:
 * first as an applied resource, and otherwise as a child resource. It checks the requested pod and
 * container against that resource's stored manifest and finds the deployment that produced the
 * resource. It then finds the Kubernetes monitor for the machine, creates a session for the
 * current user, and queues a fetch request on that monitor's stream connection. The caller gets
 * back only the session id.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Octopus.Core.Extensions;
using Octopus.Core.Features.Kubernetes;
using Octopus.Core.Grpc.Stream;
using Octopus.Core.Model.Observability;
using Octopus.Core.Model.Users;
using Octopus.Core.Persistence;
using Octopus.Core.Security.Permissions;
using Octopus.Core.Security.Restrictions.ModelRestrictionMap.Observability;
using Octopus.Observability.Features.Monitor;
using Octopus.Observability.MessageContracts;
using Octopus.Observability.MessageContracts.Features.ContainerLogs;
using Octopus.Observability.MessageContracts.Features.Kubernetes;
using Octopus.Observability.Models;
using Octopus.Observability.Persistence.Repositories;
using Octopus.Server.Extensibility.Mediator;
using Octopus.Server.MessageContracts.Features.Kubernetes;
using Octopus.Server.MessageContracts.Features.Observability;
using Octopus.Server.MessageContracts.Features.Projects.Releases.Deployments;
using Octopus.Server.MessageContracts.Features.Users;
using FetchContainerLogsRequest = Octopus.Observability.MessageContracts.FetchContainerLogsRequest;
using FetchContainerLogsResponse = Octopus.Observability.MessageContracts.FetchContainerLogsResponse;

namespace Octopus.Observability.Features.ContainerLogs
{
    /// <summary>
    /// The handler keeps no state of its own between calls, so concurrent commands share only the
    /// injected collaborators.
    /// </summary>
    public class BeginContainerLogsCommandHandler(
        IOctopusPrincipalInternal octopusPrincipal,
        IAccessChecker<ViewLiveStatusRequest> accessChecker,
        ApplicationInstanceRepository applicationInstanceRepository,
        AppliedKubernetesMonitoredResourceRepository appliedKubernetesMonitoredResourceRepository,
        ChildKubernetesMonitoredResourceRepository childKubernetesMonitoredResourceRepository,
        ManifestRepository manifestRepository,
        IReadOnlyDocumentStore<KubernetesMonitor, KubernetesMonitorId> kubernetesMonitorStore,
        ContainerLogSessionManager containerLogSessionManager,
        IStreamConnectionManager<FetchContainerLogsResponse, FetchContainerLogsRequest> streamConnectionManager,
        DesiredResourceRepository desiredResourceRepository
    ) : IHandleCommand<BeginContainerLogsCommand, BeginContainerLogsResponse>
    {
        /// <summary>
        /// The steps run in order. An exception from resource resolution, manifest validation or
        /// the monitor lookup ends the call before a session is created or a message is queued.
        /// </summary>
        public async Task<BeginContainerLogsResponse> Handle(BeginContainerLogsCommand command, CancellationToken cancellationToken)
        {
            // This check runs before any repository read, so every lookup below happens only after
            // it has returned.
            accessChecker.AssertCanView(new ViewLiveStatusRequest(command.SpaceId, command.ProjectId, command.EnvironmentId, command.TenantId));

            var applicationInstance = await applicationInstanceRepository.Get(command.SpaceId, command.ProjectId, command.EnvironmentId, command.TenantId, cancellationToken);

            // Both resolution paths throw when the resource record has no namespace, so the
            // nullable namespace returned here is non-null in practice.
            var (kubernetesNamespace, deploymentId) = await GetResourceDetails(command, applicationInstance.Id, cancellationToken);

            // SingleOrDefaultAsync expects at most one monitor per machine. When there is none,
            // the null-coalescing throw reports the missing monitor for this deployment target.
            var monitor = await kubernetesMonitorStore
                              .Query()
                              .SingleOrDefaultAsync(a => a.MachineId == command.MachineId, cancellationToken) ?? throw KubernetesMonitorNotFoundException.ForDeploymentTarget(command.MachineId);

            // The session records the user, the monitor installation and the deployment, so later
            // reads can be tied back to all three.
            var session = containerLogSessionManager.CreateSession(octopusPrincipal.Id.ToUserId(), monitor.InstallationId, deploymentId);

            // The request is only queued on the connection keyed by the same installation id that
            // is stored on the session. The handler does not wait for any log output.
            await streamConnectionManager.QueueMessage(StreamConnectionId.FromKubernetesMonitorInstallationId(monitor.InstallationId),
                                                       new FetchContainerLogsRequest
                                                       {
                                                           ContainerName = command.ContainerName,
                                                           PodName = command.PodName,
                                                           ShowPreviousContainer = command.ShowPreviousContainer,
                                                           Namespace = kubernetesNamespace.ToString(),
                                                           SessionId = new SessionId { Value = session.SessionId.ToString() },
                                                           ClusterId = new ClusterId { Value = command.MachineId.Value }
                                                       }, cancellationToken);

            return new BeginContainerLogsResponse(session.SessionId);
        }

        /// <summary>
        /// The command's id is first tried as a desired resource id against applied resources. Only
        /// when that TryGet returns null is the same id reinterpreted as a monitored-resource id
        /// and looked up among child resources. For example, an id that matches no applied resource
        /// on this machine and application instance falls through to the child path.
        /// </summary>
        private async Task<(KubernetesTinyTypes.KubernetesNamespace? KubernetesNamespace, DeploymentId DeploymentId)> GetResourceDetails(BeginContainerLogsCommand command, ApplicationInstanceId applicationInstanceId, CancellationToken cancellationToken)
        {
            var appliedResourceDetails = await GetResourceDetailsForAppliedResource(command, applicationInstanceId, cancellationToken);
            if (appliedResourceDetails != null)
            {
                return appliedResourceDetails.Value;
            }

            return await GetResourceDetailsForChildResource(command, applicationInstanceId, cancellationToken);
        }

        /// <summary>
        /// Null means the id names no applied resource. It is not a failure signal, because real
        /// failures throw.
        /// </summary>
        private async Task<(KubernetesTinyTypes.KubernetesNamespace? KubernetesNamespace, DeploymentId DeploymentId)?> GetResourceDetailsForAppliedResource(BeginContainerLogsCommand command,
                                                                                                                                                               ApplicationInstanceId applicationInstanceId,
                                                                                                                                                               CancellationToken cancellationToken)
        {
            var appliedResource = await appliedKubernetesMonitoredResourceRepository
                                        .TryGet(applicationInstanceId, command.MachineId, command.DesiredOrKubernetesMonitoredResourceId.ToDesiredResourceId(), cancellationToken);
            if (appliedResource == null)
            {
                return null;
            }

            // An applied record that exists but is not a present resource throws here instead of
            // falling back to the child path.
            if (appliedResource is not PresentKubernetesMonitoredResource present)
            {
                throw new InvalidOperationException($"Expected resource to be PresentKubernetesMonitoredResource but was {appliedResource.GetType().Name}");
            }

            var manifest = await manifestRepository.TryGetManifest(present.GetManifestAttachmentReference()
                                                                          .Key,
                                                                   cancellationToken);

            // Pod and container names are null-forgiven here. A null pod name compares unequal to
            // the manifest's pod name, so validation rejects it.
            ValidateResourceDetails(command.PodName!, command.ContainerName!, manifest);

            // This check runs after manifest validation, so a missing or mismatched manifest is
            // reported before a missing namespace.
            if (present.KubernetesNamespace == null)
            {
                throw new InvalidOperationException("Expected resource to have a namespace");
            }

            // For an applied resource, the deployment comes directly from the desired resource
            // that the record points to.
            var desiredResource = await desiredResourceRepository.Get(present.DesiredResourceId, cancellationToken);

            return (present.KubernetesNamespace, desiredResource.DeploymentId);
        }

        private async Task<(KubernetesTinyTypes.KubernetesNamespace? KubernetesNamespace, DeploymentId DeploymentId)> GetResourceDetailsForChildResource(BeginContainerLogsCommand command, ApplicationInstanceId applicationInstanceId, CancellationToken cancellationToken)
        {
            var resource = await childKubernetesMonitoredResourceRepository
                                 .Get(applicationInstanceId, command.MachineId, command.DesiredOrKubernetesMonitoredResourceId
                                                                                       .ToKubernetesMonitoredResourceId(),
                                      cancellationToken);

            // The manifest is the child's own, so the pod and container names are checked against
            // this resource itself rather than against its root parent.
            var manifest = await manifestRepository.TryGetManifest(resource.GetAttachmentReference()
                                                                           .Key,
                                                                   cancellationToken);

            ValidateResourceDetails(command.PodName!, command.ContainerName!, manifest);

            if (resource.KubernetesNamespace == null)
            {
                throw new InvalidOperationException("Expected resource to have a namespace");
            }

            // A child resource carries no desired resource id. Its deployment is reached through
            // its root parent, which must be a present applied resource.
            var desiredResource = await GetDesiredResource(resource.ApplicationInstanceId, resource.MachineId, resource.RootParentResourceId, cancellationToken);

            return (resource.KubernetesNamespace, desiredResource.DeploymentId);
        }

        /// <summary>
        /// Throws on the first failed rule, in this order: no manifest, no pod namespace, pod name
        /// mismatch, container not listed. For example, a manifest for pod "web-1" with containers
        /// "app" and "sidecar" accepts the pair "web-1"/"sidecar" but rejects "Web-1", because
        /// string inequality is ordinal and case-sensitive.
        /// </summary>
        private void ValidateResourceDetails(string requestPodName, string requestContainerName, KubernetesTinyTypes.ManifestWithSensitiveValues? manifest)
        {
            if (manifest == null)
            {
                throw new InvalidOperationException("Failed to find manifest for resource");
            }

            var (podDetails, containerNames) = ManifestParser.ParsePodManifest(manifest);

            if (podDetails.Namespace == null)
            {
                throw new InvalidOperationException("Expected resource to have a namespace");
            }

            // The pod name must match exactly. Partial or case-insensitive matches are rejected.
            if (requestPodName != podDetails.Name)
            {
                throw new InvalidOperationException($"Requested pod name {requestPodName} does not match the pod name in the manifest {podDetails.Name}");
            }

            if (!containerNames.Contains(requestContainerName))
            {
                throw new InvalidOperationException($"Requested container name {requestContainerName} does not match any of the container names in the manifest");
            }
        }

        private async Task<DesiredResource> GetDesiredResource(ApplicationInstanceId applicationInstanceId, Server.MessageContracts.Features.Machines.MachineId machineId, Observability.MessageContracts.Features.Kubernetes.KubernetesMonitoredResourceId rootParentResourceId, CancellationToken cancellationToken)
        {
            // A root parent that is not found as a present applied resource ends the request with
            // an exception, so no deployment id is guessed.
            var rootParent = await appliedKubernetesMonitoredResourceRepository.TryGetPresentResource(applicationInstanceId, machineId, rootParentResourceId, cancellationToken);

            if (rootParent == null)
            {
                throw new InvalidOperationException("Failed to find root parent resource");
            }

            return await desiredResourceRepository.Get(rootParent.DesiredResourceId, cancellationToken);
        }
    }
}
