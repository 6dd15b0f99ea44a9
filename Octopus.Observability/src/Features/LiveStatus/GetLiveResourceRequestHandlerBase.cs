using Octopus.Server.MessageContracts;
using NodaTime;
using Octopus.Core.Features.Kubernetes;
using Octopus.Core.Model.Exceptions;
using Octopus.CoreUtilities.Extensions;
using Octopus.Observability.MessageContracts.Features.Kubernetes;
using Octopus.Observability.Models;
using Octopus.Observability.Persistence.Repositories;
using Octopus.Server.MessageContracts.Features.Kubernetes.KubernetesTinyTypes;

namespace Octopus.Observability.Features.LiveStatus;

/// <summary>
/// Resolves a requested ID first as an applied (top-level) resource, then as a child resource, and
/// builds the whole subtree beneath it with manifests.
/// </summary>
public abstract class GetLiveResourceRequestHandlerBase<T>(
    IDesiredResourceRepository<T> desiredResourceRepository,
    AppliedKubernetesMonitoredResourceRepository appliedKubernetesMonitoredResourceRepository,
    ChildKubernetesMonitoredResourceRepository childKubernetesMonitoredResourceRepository) where T : DesiredResource
{
    protected async Task<GetResourceResponse> HandleRequest(GetLiveResourceRequest request, ApplicationInstance applicationInstance, Instant now, CancellationToken cancellationToken)
    {
        // When GetOrCreateResource is used to retrieve a resource for the UI, the Observability service may
        // have received observations for the resource for the first time. When this occurs, the details of the
        // resource such as name or namespace will not be known. Therefore when we check if the requested
        // resource is actually in the cache, we should check the DesiredOrKubernetesMonitoredResourceId as an
        // AppliedKubernetesMonitoredResourceId first.
        var kubernetesMonitoredResponse = await HandleAppliedKubernetesResource(request, applicationInstance, now, cancellationToken);
        if (kubernetesMonitoredResponse != null)
        {
            return kubernetesMonitoredResponse;
        }

        // Now that we've checked of the KubernetesMonitoredResourceId belongs to an applied resource, it
        // must be a child resource.
        return await HandleChildKubernetesResource(request, applicationInstance, now, cancellationToken);
    }

    /// <summary>
    /// Returns null only when no applied resource matches the ID, which tells the caller to retry
    /// the lookup as a child resource.
    /// </summary>
    async Task<GetResourceResponse?> HandleAppliedKubernetesResource(
        GetLiveResourceRequest request,
        ApplicationInstance applicationInstance,
        Instant now,
        CancellationToken cancellationToken)
    {
        var kubernetesMonitoredResource = await appliedKubernetesMonitoredResourceRepository.TryGet(
            applicationInstance.Id,
            request.SourceId,
            request.DesiredOrKubernetesMonitoredResourceId.ToDesiredResourceId(),
            cancellationToken);

        // Any other subtype falls through to null and is then looked up as a child resource.
        switch (kubernetesMonitoredResource)
        {
            case PresentKubernetesMonitoredResource presentResource:
                // We never know which Deployment's desired resources we should look up, so we need to
                // query it for the OctopusDeploymentId
                var desiredResource = await desiredResourceRepository.Get(applicationInstance.Id, presentResource.DesiredResourceId, cancellationToken);
                var sensitiveValues = await GetSensitiveValues(desiredResource, cancellationToken);
                var presentResourceManifest = await TryGetManifest(presentResource, cancellationToken);
                // The set literal seeds the walk with just this resource; the empty collection
                // accumulates every descendant, not only direct children.
                var childResources = await ListChildResources(applicationInstance.Id, [presentResource.Id], [], cancellationToken);
                var childResourceLookupMap = await GetChildLookupMap(childResources, cancellationToken);
                return new GetResourceResponse(LiveStatusDetailedResourceMapper.MapPresentResource(presentResource, childResourceLookupMap, presentResourceManifest, sensitiveValues, now));

            case MissingKubernetesMonitoredResource missingResource:
                // A missing resource has nothing to show beneath it, so no desired resource,
                // sensitive values or children are fetched.
                return new GetResourceResponse(LiveStatusDetailedResourceMapper.MapMissingResource(missingResource, now));

            case UnknownKubernetesMonitoredResource unknownResource:
                var desiredResourceOfUnknownResource = await desiredResourceRepository.Get(applicationInstance.Id, unknownResource.DesiredResourceId, cancellationToken);
                return new GetResourceResponse(LiveStatusDetailedResourceMapper.MapUnknownResource(unknownResource, desiredResourceOfUnknownResource, now));
        }

        return null;
    }

    async Task<GetResourceResponse> HandleChildKubernetesResource(GetLiveResourceRequest request, ApplicationInstance applicationInstance, Instant now, CancellationToken cancellationToken)
    {
        var childResource = await childKubernetesMonitoredResourceRepository.TryGet(
            applicationInstance.Id, request.SourceId, request.DesiredOrKubernetesMonitoredResourceId.ToKubernetesMonitoredResourceId(), cancellationToken);

        if (childResource == null)
        {
            // Reached only after the applied lookup also failed, so the ID matches neither kind of
            // resource.
            throw new EntityNotFoundException($"Unable to find child resource with ID {request.DesiredOrKubernetesMonitoredResourceId}");
        }

        // Sensitive values belong to the deployment of the top-level resource, so the root parent,
        // not the immediate parent, is resolved.
        var parentResource = await appliedKubernetesMonitoredResourceRepository.TryGetPresentResource(
            applicationInstance.Id, request.SourceId, childResource.RootParentResourceId, cancellationToken);

        if (parentResource == null)
        {
            throw new EntityNotFoundException($"Unable to find parent resource with ID {childResource.RootParentResourceId}");
        }

        var desiredResource = await desiredResourceRepository.Get(applicationInstance.Id, parentResource.DesiredResourceId, cancellationToken);
        // Make sure we have sensitive values for the deployment being retrieved otherwise we will not be
        // able to fetch logs or events for resources which require sensitive values
        var sensitiveValues = await GetSensitiveValues(desiredResource, cancellationToken);
        var childResourceManifest = await TryGetManifest(childResource, cancellationToken);
        var childResources = await ListChildResources(applicationInstance.Id, [childResource.Id], [], cancellationToken);
        var childResourceLookupMap = await GetChildLookupMap(childResources, cancellationToken);
        return new GetResourceResponse(LiveStatusDetailedResourceMapper.MapChildResource(childResource, childResourceLookupMap, childResourceManifest, sensitiveValues, now));
    }

    protected abstract Task<SensitiveStringArray> GetSensitiveValues(T desiredResource, CancellationToken cancellationToken);
    protected abstract Task<ManifestWithSensitiveValues?> TryGetManifest(PresentKubernetesMonitoredResource resource, CancellationToken cancellationToken);
    protected abstract Task<ManifestWithSensitiveValues?> TryGetManifest(ChildKubernetesMonitoredResource resource, CancellationToken cancellationToken);

    /// <summary>
    /// Breadth-first walk: each round lists the children of the current level and makes them the
    /// next level. Example: root A with children B, C and B's child D takes three rounds and
    /// returns B, C, D. Both parentIds and resources are modified in place. Cancellation stops the
    /// walk between rounds and returns what was gathered so far. A cycle in parent links would
    /// never empty the set.
    /// </summary>
    async Task<ICollection<ChildKubernetesMonitoredResource>> ListChildResources(ApplicationInstanceId applicationInstanceId, HashSet<KubernetesMonitoredResourceId> parentIds, ICollection<ChildKubernetesMonitoredResource> resources, CancellationToken cancellationToken)
    {
        // Until there are no longer any children resources
        while (parentIds.Count > 0 && !cancellationToken.IsCancellationRequested)
        {
            var childResources = new List<ChildKubernetesMonitoredResource>();

            foreach (var parentId in parentIds)
            {
                var children = await childKubernetesMonitoredResourceRepository.ListChildResources(applicationInstanceId, parentId, cancellationToken);
                resources.AddRange(children);
                childResources.AddRange(children);
            }

            // The parent ids become whatever the IDs of the child resources are
            parentIds.Clear();
            parentIds.AddRange(childResources.Select(r => r.Id));
        }

        return resources;
    }

    /// <summary>
    /// Fetches one manifest per descendant, one call each, then groups them by immediate parent so
    /// the mapper can rebuild the tree level by level.
    /// </summary>
    async Task<ILookup<KubernetesMonitoredResourceId, (ChildKubernetesMonitoredResource resource, ManifestWithSensitiveValues? manifest)>> GetChildLookupMap(ICollection<ChildKubernetesMonitoredResource> resources, CancellationToken cancellationToken)
    {
        var resourceList = new List<(ChildKubernetesMonitoredResource resource, ManifestWithSensitiveValues? manifest)>();
        foreach (var resource in resources)
        {
            var resourceManifest = await TryGetManifest(resource, cancellationToken);
            resourceList.Add((resource, resourceManifest));
        }

        // Keyed by ParentResourceId rather than RootParentResourceId, so a resource appears only
        // under its direct parent; a missing key yields an empty group, not an error.
        return resourceList.ToLookup(r => r.resource.ParentResourceId);
    }
}
