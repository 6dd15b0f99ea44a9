/*
 * Returns the detail view of one live Kubernetes resource, along with all of its descendants.
 * After a view-permission check and an application instance lookup, the request ID is first tried
 * as an applied resource and, if that finds nothing, as a child resource. For a present applied
 * resource or a child resource, the handler gathers three things: the sensitive values of the
 * related deployment, the resource's own manifest, and every descendant with its manifest. The
 * descendants are grouped by parent into a lookup for the mapper. Missing and unknown applied
 * resources are mapped without manifests or children.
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
using Octopus.CoreUtilities.Extensions;
using Octopus.Observability.MessageContracts.Features.Kubernetes;
using Octopus.Observability.Models;
using Octopus.Observability.Persistence.Repositories;
using Octopus.Server.Extensibility.Mediator;
using Octopus.Server.MessageContracts.Features.Kubernetes;
using ViewLiveStatusRequest = Octopus.Core.Security.Restrictions.ModelRestrictionMap.Observability.ViewLiveStatusRequest;
using ManifestWithSensitiveValues = Octopus.Server.MessageContracts.Features.Kubernetes.KubernetesTinyTypes.ManifestWithSensitiveValues;

namespace Octopus.Observability.Features.LiveStatus;

public class GetLiveResourceRequestHandler : IHandleRequest<GetLiveResourceRequest, GetLiveResourceResponse>
{
    readonly DesiredResourceRepository desiredResourceRepository;
    readonly AppliedKubernetesMonitoredResourceRepository appliedKubernetesMonitoredResourceRepository;
    readonly ChildKubernetesMonitoredResourceRepository childKubernetesMonitoredResourceRepository;
    readonly ApplicationInstanceRepository applicationInstanceRepository;
    readonly ManifestRepository manifestRepository;
    readonly IAccessChecker<ViewLiveStatusRequest> accessChecker;
    /// <summary>
    /// Read through GetSensitiveValues using the deployment ID of a desired resource. The values it
    /// returns go to the mapper together with the manifests.
    /// </summary>
    readonly IReadOnlyDocumentStore<KubernetesExecutionSensitiveValues, KubernetesExecutionSensitiveValuesId> sensitiveValuesDocumentStore;

    public GetLiveResourceRequestHandler(
        DesiredResourceRepository desiredResourceRepository,
        AppliedKubernetesMonitoredResourceRepository appliedKubernetesMonitoredResourceRepository,
        ChildKubernetesMonitoredResourceRepository childKubernetesMonitoredResourceRepository,
        ApplicationInstanceRepository applicationInstanceRepository,
        ManifestRepository manifestRepository,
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

    public async Task<GetLiveResourceResponse> Handle(GetLiveResourceRequest request, CancellationToken cancellationToken)
    {
        // Permission is checked before any repository read, so no resource data is loaded for a
        // caller who fails the check.
        accessChecker.AssertCanView(new ViewLiveStatusRequest(request.SpaceId, request.ProjectId, request.EnvironmentId, request.TenantId));
        // The instance's Id scopes both the applied-resource lookup and the child-resource lookup
        // that follow.
        var applicationInstance = await applicationInstanceRepository.Get(request.SpaceId, request.ProjectId, request.EnvironmentId, request.TenantId, cancellationToken);

        // Check applied resources first since the ID could match either an applied or child resource
        var response = await HandleAppliedKubernetesResource(request, applicationInstance, cancellationToken);
        // Null means the ID matched no applied resource of a handled kind. Only in that case is
        // the same ID tried as a child resource.
        if (response != null)
        {
            return response;
        }

        // The child path throws EntityNotFoundException instead of returning null, so a request
        // that matches nothing ends in that exception.
        var childResponse = await HandleChildKubernetesResource(request, applicationInstance, cancellationToken);
        return childResponse;
    }

    async Task<GetLiveResourceResponse?> HandleAppliedKubernetesResource(GetLiveResourceRequest request, ApplicationInstance applicationInstance, CancellationToken cancellationToken)
    {
        // The same raw request ID is converted here to a desired-resource ID, and in the child
        // path to a monitored-resource ID.
        var appliedResource = await appliedKubernetesMonitoredResourceRepository.TryGet(applicationInstance.Id,
            request.MachineId, DesiredResourceIdExtensionMethods.ToDesiredResourceId(request.DesiredOrKubernetesMonitoredResourceId), cancellationToken);

        switch (appliedResource)
        {
            // A present resource is the only applied case that loads a manifest, sensitive values
            // and descendants.
            case PresentKubernetesMonitoredResource presentResource:
            {
                var desiredResource = await desiredResourceRepository.Get(presentResource.DesiredResourceId, cancellationToken);
                var sensitiveValues = await sensitiveValuesDocumentStore.GetSensitiveValues(desiredResource.DeploymentId, cancellationToken);
                var presentResourceManifest = await manifestRepository.TryGetManifest(presentResource.GetManifestAttachmentReference().Key, cancellationToken);

                // The traversal is seeded with this resource's ID and a fresh list, so the result
                // holds its whole subtree rather than just its direct children.
                var appliedResourceChildren = await ListChildResources(new HashSet<KubernetesMonitoredResourceId>() { presentResource.Id }, new List<ChildKubernetesMonitoredResource>(), cancellationToken);
                var childLookupMap = await GetChildLookupMap(appliedResourceChildren, cancellationToken);
                var mappedResource = LiveStatusDetailedResourceMapper.MapPresentResource(presentResource, childLookupMap, presentResourceManifest, sensitiveValues.SensitiveValues);
                return new GetLiveResourceResponse(mappedResource);
            }
            // A missing resource is mapped from its monitored record alone. No desired resource,
            // manifest, sensitive values or children are loaded.
            case MissingKubernetesMonitoredResource missingKubernetesMonitoredResource:
            {
                var mappedResource = LiveStatusDetailedResourceMapper.MapMissingResource(missingKubernetesMonitoredResource);
                return new GetLiveResourceResponse(mappedResource);
            }
            // An unknown resource needs its desired resource for mapping, but its manifest and
            // children are not loaded.
            case UnknownKubernetesMonitoredResource unknownKubernetesMonitoredResource:
            {
                var desiredResource = await desiredResourceRepository.Get(unknownKubernetesMonitoredResource.DesiredResourceId, cancellationToken);
                var mappedResource = LiveStatusDetailedResourceMapper.MapUnknownResource(unknownKubernetesMonitoredResource, desiredResource);
                return new GetLiveResourceResponse(mappedResource);
            }
        }

        // Reached when TryGet yields none of the three handled kinds, for example when no record
        // exists. The caller then falls through to the child lookup.
        return null;
    }

    async Task<GetLiveResourceResponse?> HandleChildKubernetesResource(GetLiveResourceRequest request, ApplicationInstance applicationInstance, CancellationToken cancellationToken)
    {
        var childResource = await childKubernetesMonitoredResourceRepository.TryGet(applicationInstance.Id, request.MachineId, KubernetesMonitoredResourceIdExtensionMethods.ToKubernetesMonitoredResourceId(request.DesiredOrKubernetesMonitoredResourceId), cancellationToken);

        if (childResource == null)
        {
            throw new EntityNotFoundException($"Unable to find child resource with ID {request.DesiredOrKubernetesMonitoredResourceId}");
        }
        
        // The root parent is the top-level applied resource, not necessarily the immediate parent.
        // It must be a present resource, because its DesiredResourceId is the route to the
        // deployment's sensitive values.
        var rootResource = await appliedKubernetesMonitoredResourceRepository.TryGetPresentResource(applicationInstance.Id, request.MachineId, childResource.RootParentResourceId, cancellationToken);
        if (rootResource == null)
        {
            throw new EntityNotFoundException($"Unable to find parent resource with ID {childResource.RootParentResourceId}");
        }

        var desiredResource = await desiredResourceRepository.Get(rootResource.DesiredResourceId, cancellationToken);
        // The sensitive values come from the root's deployment, so a child is shown with the same
        // values as the applied resource it belongs to.
        var sensitiveValues = await sensitiveValuesDocumentStore.GetSensitiveValues(desiredResource.DeploymentId, cancellationToken);
        var childResourceManifest = await manifestRepository.TryGetManifest(childResource.GetAttachmentReference().Key, cancellationToken);

        // Seeding with the child's own ID limits the traversal to the child's subtree.
        var childResourceChildren = await ListChildResources(new HashSet<KubernetesMonitoredResourceId>() { childResource.Id }, new List<ChildKubernetesMonitoredResource>(), cancellationToken);
        var childLookupMap = await GetChildLookupMap(childResourceChildren, cancellationToken);
        var mappedChildResource = LiveStatusDetailedResourceMapper.MapChildResource(childResource, childLookupMap, childResourceManifest, sensitiveValues.SensitiveValues);
        return new GetLiveResourceResponse(mappedChildResource);
    }

    // Fetch each level of the child resource tree by level, not all at once
    async Task<ICollection<ChildKubernetesMonitoredResource>> ListChildResources(HashSet<KubernetesMonitoredResourceId> parentIds, ICollection<ChildKubernetesMonitoredResource> resources, CancellationToken cancellationToken)
    {
        // Breadth-first, one level per loop pass. Example: A has children B and C, and B has child
        // D. Pass 1 reads A and adds B and C; pass 2 reads B (adds D) and C (adds nothing); pass 3
        // reads D, finds no children, and the loop ends with [B, C, D]. If cancellation is
        // requested, the loop stops at the next pass and returns what was collected so far.
        while (parentIds.Count != 0 && !cancellationToken.IsCancellationRequested)
        {
            var nextParentIds = new List<KubernetesMonitoredResourceId>();
            foreach (var parentId in parentIds)
            {
                // Each parent costs one repository call, issued sequentially.
                var childResourceList = await childKubernetesMonitoredResourceRepository.ListChildResources(parentId, cancellationToken);
                resources.AddRange(childResourceList);
                nextParentIds.AddRange(childResourceList.Select(r => r.Id));
            }

            // The caller's set is cleared and refilled in place, so callers pass a new set each
            // time. Copying into a HashSet also collapses duplicate IDs within a level.
            parentIds.Clear();
            parentIds.AddRange(nextParentIds);
        }

        return resources;
    }

    /// <summary>
    /// Fetches each descendant's manifest one at a time, then groups the pairs by ParentResourceId.
    /// The mapper can then find the direct children of any node by its ID.
    /// </summary>
    async Task<ILookup<KubernetesMonitoredResourceId, (ChildKubernetesMonitoredResource, ManifestWithSensitiveValues)>> GetChildLookupMap(ICollection<ChildKubernetesMonitoredResource> resources, CancellationToken cancellationToken)
    {
        var resourceList = new List<(ChildKubernetesMonitoredResource, ManifestWithSensitiveValues)>();
        foreach (var resource in resources)
        {
            var rawManifest = await manifestRepository.TryGetManifest(resource.GetAttachmentReference().Key, cancellationToken);
            resourceList.Add((resource, rawManifest));
        }

        // With the earlier example, lookup[A] yields B and C, and lookup[B] yields D. As with any
        // ILookup, a key with no entries, such as D, yields an empty sequence rather than failing.
        return resourceList.ToLookup(r => r.Item1.ParentResourceId);
    }
}
