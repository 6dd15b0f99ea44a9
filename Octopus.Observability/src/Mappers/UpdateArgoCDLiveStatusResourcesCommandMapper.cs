/*
 * Converts an ArgoCD gateway watch response into an UpdateArgoCDLiveStatusResourcesCommand tagged
 * with the calling gRPC client id. The response's present, missing and child resource lists each
 * go through the MapResource overload that matches the element type. Each overload wraps raw
 * strings in Kubernetes tiny types and builds a group/version/kind resource. A blank namespace
 * becomes null, and blank status codes fall back to fixed defaults instead of being parsed.
 */
using System.Linq;
using Octopus.ArgoCD.Gateway.MessageContracts;
using Octopus.Core.Extensions;
using Octopus.Observability.MessageContracts.Features.Kubernetes;
using Octopus.Server.MessageContracts.Features.Kubernetes.KubernetesTinyTypes;
using Octopus.Server.MessageContracts.Grpc;

namespace Octopus.Observability.Mappers;

public static class UpdateArgoCDLiveStatusResourcesCommandMapper
{
    /// <summary>
    /// Guid.Parse throws a FormatException if the application uid is not a valid GUID. ToList runs
    /// every mapping eagerly, so any parsing failure in a resource surfaces from this call.
    /// </summary>
    public static UpdateArgoCDLiveStatusResourcesCommand MapCommand(GrpcClientId clientId, WatchApplicationResourcesResponse message)
    {
        return new UpdateArgoCDLiveStatusResourcesCommand(
            clientId,
            System.Guid.Parse(message.Results.ApplicationUid.Value),
            message.Results.PresentResources.Select(MapResource).ToList(),
            message.Results.MissingResources.Select(MapResource).ToList(),
            message.Results.ChildResources.Select(MapResource).ToList()
        );
    }

    /// <summary>
    /// Present resources are the only kind that carry both a health status and a sync status.
    /// </summary>
    public static ArgoCDApplicationPresentResourceResource MapResource(PresentApplicationResource resource)
    {
        // A blank health code maps to Missing and a blank sync code to Unknown, otherwise the
        // string goes through ToEnum. For example, a sync code of "   " yields Unknown. The sync
        // message is always empty.
        return new ArgoCDApplicationPresentResourceResource(
            resource.ResourceUid.ToKubernetesMonitoredResourceId(),
            resource.Name.ToKubernetesResourceName(),
            string.IsNullOrWhiteSpace(resource.KubernetesNamespace) ? null : resource.KubernetesNamespace.ToKubernetesNamespace(),
            new GroupVersionKindResource(
                resource.Group,
                resource.Version,
                resource.Kind
            ),
            new ResourceStatusResource(
                string.IsNullOrWhiteSpace(resource.ResourceStatusCode) ? StatusCodeResource.Missing : resource.ResourceStatusCode.ToEnum<StatusCodeResource>(),
                resource.ResourceStatusMessage
            ),
            new ResourceSyncStatusResource(
                string.IsNullOrWhiteSpace(resource.ResourceSyncStatusCode) ? SyncStatusCodeResource.Unknown : resource.ResourceSyncStatusCode.ToEnum<SyncStatusCodeResource>(),
                string.Empty
            )
        );
    }

    /// <summary>
    /// Missing resources have no uid or status, so only the name, namespace and group/version/kind
    /// are mapped.
    /// </summary>
    public static ArgoCDApplicationMissingResourceResource MapResource(MissingApplicationResource resource)
    {
        return new ArgoCDApplicationMissingResourceResource(
            resource.Name.ToKubernetesResourceName(),
            string.IsNullOrWhiteSpace(resource.KubernetesNamespace) ? null : resource.KubernetesNamespace.ToKubernetesNamespace(),
            new GroupVersionKindResource(
                resource.Group,
                resource.Version,
                resource.Kind
            )
        );
    }

    /// <summary>
    /// Child resources carry their own, parent and root uids, so each one can be placed under its
    /// parent within its root resource. They have a health status but no sync status.
    /// </summary>
    public static ArgoCDApplicationChildResourceResource MapResource(ChildApplicationResource resource)
    {
        return new ArgoCDApplicationChildResourceResource(
            resource.ResourceUid.ToKubernetesMonitoredResourceId(),
            resource.ParentResourceUid.ToKubernetesMonitoredResourceId(),
            resource.RootResourceUid.ToKubernetesMonitoredResourceId(),
            resource.Name.ToKubernetesResourceName(),
            string.IsNullOrWhiteSpace(resource.KubernetesNamespace) ? null : resource.KubernetesNamespace.ToKubernetesNamespace(),
            new GroupVersionKindResource(
                resource.Group,
                resource.Version,
                resource.Kind
            ),
            new ResourceStatusResource(
                string.IsNullOrWhiteSpace(resource.ResourceStatusCode) ? StatusCodeResource.Missing : resource.ResourceStatusCode.ToEnum<StatusCodeResource>(),
                resource.ResourceStatusMessage
            )
        );
    }
}
