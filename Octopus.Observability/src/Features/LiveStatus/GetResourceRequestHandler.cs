/*
 * Serves a request for the detailed live status of one Kubernetes resource, after checking that
 * the caller may view live status for the request's space, project, environment and tenant. The
 * requested id is first tried as a desired resource id against applied resources. If that lookup
 * yields none of the three handled kinds, the id is retried as a monitored resource id against
 * child resources. For present and child resources, the handler walks every descendant level by
 * level, fetches each descendant's manifest and hands the mapper a lookup grouped by parent id.
 * Sensitive values come from the deployment behind the root desired resource.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Octopus.Core.Features.Kubernetes;
using Octopus.Core.Model.Exceptions;
using Octopus.Core.Model.Kubernetes;
using Octopus.Core.Persistence;
using Octopus.Core.Security.Permissions;
using Octopus.Core.Security.Restrictions.ModelRestrictionMap.Observability;
using Octopus.CoreUtilities.Extensions;
using Octopus.Observability.MessageContracts.Features.Kubernetes;
using Octopus.Observability.Models;
using Octopus.Observability.Persistence.Repositories;
using Octopus.Server.Extensibility.Mediator;
using Octopus.Server.MessageContracts.Features.Kubernetes;
using GetResourceRequest = Octopus.Observability.MessageContracts.Features.Kubernetes.GetResourceRequest;
using GetResourceResponse = Octopus.Observability.MessageContracts.Features.Kubernetes.GetResourceResponse;
using KubernetesMonitoredResourceId = Octopus.Observability.MessageContracts.Features.Kubernetes.KubernetesMonitoredResourceId;
using ManifestWithSensitiveValues = Octopus.Server.MessageContracts.Features.Kubernetes.KubernetesTinyTypes.ManifestWithSensitiveValues;

namespace Octopus.Observability.Features.LiveStatus
{
    public class GetResourceRequestHandler : IHandleRequest<GetResourceRequest, GetResourceResponse>
    {
        readonly DesiredResourceRepository desiredResourceRepository;
        readonly AppliedKubernetesMonitoredResourceRepository appliedKubernetesMonitoredResourceRepository;
        readonly ChildKubernetesMonitoredResourceRepository childKubernetesMonitoredResourceRepository;
        readonly ApplicationInstanceRepository applicationInstanceRepository;
        readonly IManifestRepository manifestRepository;
        readonly IAccessChecker<ViewLiveStatusRequest> accessChecker;
        /// <summary>
        /// Read through the GetSensitiveValues extension with a deployment id taken from a desired
        /// resource.
        /// </summary>
        readonly IReadOnlyDocumentStore<KubernetesExecutionSensitiveValues, KubernetesExecutionSensitiveValuesId> sensitiveValuesDocumentStore;

        public GetResourceRequestHandler(DesiredResourceRepository desiredResourceRepository,
                                         AppliedKubernetesMonitoredResourceRepository appliedKubernetesMonitoredResourceRepository,
                                         ChildKubernetesMonitoredResourceRepository childKubernetesMonitoredResourceRepository,
                                         ApplicationInstanceRepository applicationInstanceRepository,
                                         IManifestRepository manifestRepository,
                                         IAccessChecker<ViewLiveStatusRequest> accessChecker,
                                         IReadOnlyDocumentStore<KubernetesExecutionSensitiveValues, KubernetesExecutionSensitiveValuesId> sensitiveValuesDocumentStore)
        {
            this.desiredResourceRepository = desiredResourceRepository;
            this.appliedKubernetesMonitoredResourceRepository = appliedKubernetesMonitoredResourceRepository;
            this.childKubernetesMonitoredResourceRepository = childKubernetesMonitoredResourceRepository;
            this.applicationInstanceRepository = applicationInstanceRepository;
            this.manifestRepository = manifestRepository;
            this.accessChecker = accessChecker;
            this.sensitiveValuesDocumentStore = sensitiveValuesDocumentStore;
        }

        /// <summary>
        /// Applied resources take precedence: the child path runs only when
        /// HandleAppliedKubernetesResource returns null, and that path throws instead of returning
        /// null when nothing matches.
        /// </summary>
        public async Task<GetResourceResponse> Handle(GetResourceRequest request, CancellationToken cancellationToken)
        {
            accessChecker.AssertCanView(new ViewLiveStatusRequest(request.SpaceId, request.ProjectId, request.EnvironmentId, request.TenantId));
            // The instance id scopes the applied and child resource lookups below; desired
            // resource reads are by id alone.
            var applicationInstance = await applicationInstanceRepository.Get(request.SpaceId, request.ProjectId, request.EnvironmentId, request.TenantId, cancellationToken);

            var appliedResource = await HandleAppliedKubernetesResource(request, applicationInstance, cancellationToken);
            if (appliedResource != null)
                return appliedResource;

            var childResource = await HandleChildKubernetesResource(request, applicationInstance, cancellationToken);
            return childResource;
        }

        /// <summary>
        /// Returns null when the id matches no applied resource, or matches one of a kind not
        /// listed in the switch, which sends Handle to the child path.
        /// </summary>
        async Task<GetResourceResponse?> HandleAppliedKubernetesResource(GetResourceRequest request,
                                                                         ApplicationInstance applicationInstance,
                                                                         CancellationToken cancellationToken)
        {
            // The incoming id is converted to a desired resource id here, while the child path
            // converts the same value to a monitored resource id.
            var resource = await appliedKubernetesMonitoredResourceRepository.TryGet(applicationInstance.Id, request.MachineId, request.DesiredOrKubernetesMonitoredResourceId.ToDesiredResourceId(), cancellationToken);

            switch (resource)
            {
                // A resource seen in the cluster: its desired resource supplies the deployment
                // whose sensitive values go to the mapper, and its own manifest may be null.
                case PresentKubernetesMonitoredResource presentResource:
                    var desiredResource = await desiredResourceRepository.Get(presentResource.DesiredResourceId, cancellationToken);

                    var sensitiveValues = await sensitiveValuesDocumentStore.GetSensitiveValues(desiredResource.DeploymentId, cancellationToken);
                    var presentResourceManifest = await manifestRepository.TryGetManifest(presentResource.GetManifestAttachmentKey(), cancellationToken);

                    // The walk starts from this resource's own id, so the returned collection
                    // holds only its descendants and not the resource itself.
                    var children = await ListChildResources(new HashSet<KubernetesMonitoredResourceId>([presentResource.Id]),
                                                            new List<ChildKubernetesMonitoredResource>(),
                                                            cancellationToken);

                    // Each descendant is paired with its manifest and keyed by its direct parent,
                    // so lookup[presentResource.Id] yields its immediate children.
                    var resourceToManifestMap = await GetChildLookupMap(children, cancellationToken);
                    return new GetResourceResponse(LiveStatusDetailedResourceMapper.MapPresentResource(
                                                       presentResource,
                                                       resourceToManifestMap,
                                                       presentResourceManifest,
                                                       sensitiveValues.SensitiveValues));
                // A missing resource is mapped from the repository record alone, with no desired
                // resource, manifest or children.
                case MissingKubernetesMonitoredResource missingResource:
                    return new GetResourceResponse(LiveStatusDetailedResourceMapper.MapMissingResource(missingResource));
                // For an unknown resource only the desired resource is loaded; no manifest,
                // sensitive values or children are read.
                case UnknownKubernetesMonitoredResource unknownResource:
                    var unknownDesiredResource = await desiredResourceRepository.Get(unknownResource.DesiredResourceId, cancellationToken);

                    return new GetResourceResponse(LiveStatusDetailedResourceMapper.MapUnknownResource(unknownResource, unknownDesiredResource));
            }

            return null;
        }

        /// <summary>
        /// Handles an id that names a child resource, using its root parent, an applied resource,
        /// to find the deployment for sensitive values.
        /// </summary>
        async Task<GetResourceResponse> HandleChildKubernetesResource(GetResourceRequest request,
                                                                      ApplicationInstance applicationInstance,
                                                                      CancellationToken cancellationToken)
        {
            // Unlike the applied path, a miss here ends the request with EntityNotFoundException,
            // which is what Handle surfaces when the id matches neither kind.
            var childResource = await childKubernetesMonitoredResourceRepository.TryGet(applicationInstance.Id, request.MachineId, request.DesiredOrKubernetesMonitoredResourceId.ToKubernetesMonitoredResourceId(), cancellationToken);
            if (childResource == null)
                throw new EntityNotFoundException($"Unable to find child resource with ID {request.DesiredOrKubernetesMonitoredResourceId}");

            // The root is fetched through TryGetPresentResource, and a null result is treated as
            // not found even though the child record itself exists.
            var parentResource = await appliedKubernetesMonitoredResourceRepository.TryGetPresentResource(applicationInstance.Id, request.MachineId, childResource.RootParentResourceId, cancellationToken);
            if (parentResource == null)
                throw new EntityNotFoundException($"Unable to find parent resource with ID {childResource.RootParentResourceId}");

            var desiredResource = await desiredResourceRepository.Get(parentResource.DesiredResourceId, cancellationToken);

            // The child is not looked up in the desired resource repository; the root's desired
            // resource supplies the deployment id.
            var sensitiveValues = await sensitiveValuesDocumentStore.GetSensitiveValues(desiredResource.DeploymentId, cancellationToken);

            var childResourceManifest = await manifestRepository.TryGetManifest(childResource.GetManifestAttachmentKey(), cancellationToken);

            // Collects descendants of the requested child only; its siblings and ancestors are not
            // included.
            var children = await ListChildResources(new HashSet<KubernetesMonitoredResourceId>([childResource.Id]),
                                                    new List<ChildKubernetesMonitoredResource>(),
                                                    cancellationToken);

            var resourceToManifestMap = await GetChildLookupMap(children, cancellationToken);
            return new GetResourceResponse(LiveStatusDetailedResourceMapper.MapChildResource(
                                               childResource,
                                               resourceToManifestMap,
                                               childResourceManifest,
                                               sensitiveValues.SensitiveValues));
        }

        /// <summary>
        /// Breadth-first walk: each pass queries the children of every id in parentIds, appends
        /// them to resources and makes their ids the next pass's parents. For root R with children
        /// A and B, and C under A, the passes see {R}, then {A, B}, then {C}, and the result is [A,
        /// B, C]. Both arguments are mutated in place.
        /// </summary>
        async Task<ICollection<ChildKubernetesMonitoredResource>> ListChildResources(HashSet<KubernetesMonitoredResourceId> parentIds,
                                                                                     ICollection<ChildKubernetesMonitoredResource> resources,
                                                                                     CancellationToken cancellationToken)
        {
            // Stops when a level has no children, or when cancellation is seen between levels; in
            // that case the resources gathered so far are returned without throwing.
            while (parentIds.Count > 0 && !cancellationToken.IsCancellationRequested)
            {
                var childIds = new List<KubernetesMonitoredResourceId>();
                foreach (var parentId in parentIds)
                {
                    var children = await childKubernetesMonitoredResourceRepository.ListChildResources(parentId, cancellationToken);

                    resources.AddRange(children);
                    childIds.AddRange(children.Select(r => r.Id));
                }

                // parentIds is reused as the next level's set, so after a normal finish the
                // caller's set is empty.
                parentIds.Clear();
                parentIds.AddRange(childIds);
            }

            return resources;
        }

        /// <summary>
        /// Fetches each manifest one at a time and keeps a resource even when its manifest is null,
        /// pairing it with null.
        /// </summary>
        async Task<ILookup<KubernetesMonitoredResourceId, (ChildKubernetesMonitoredResource resource, ManifestWithSensitiveValues? manifest)>> GetChildLookupMap(ICollection<ChildKubernetesMonitoredResource> resources, CancellationToken cancellationToken)
        {
            var resourceList = new List<(ChildKubernetesMonitoredResource resource, ManifestWithSensitiveValues? manifest)>();
            foreach (var resource in resources)
            {
                var manifestWithSensitiveValues = await manifestRepository.TryGetManifest(resource.GetManifestAttachmentKey(), cancellationToken);
                resourceList.Add((resource, manifestWithSensitiveValues));
            }

            // Grouped by direct parent, not by root. A parent with no children gives an empty
            // sequence from the lookup rather than an error. In the R/A/B/C example, R maps to A
            // and B, and A maps to C.
            return resourceList.ToLookup(r => r.resource.ParentResourceId);
        }
    }
}
