/*
 * Describes an application resource that exists in the cluster. It carries the identity fields of
 * the missing form plus a uid, a health status and a sync status, all with public setters so the
 * object can be filled after construction.
 */
using System.ComponentModel.DataAnnotations;
using Octopus.Server.MessageContracts.Attributes;
using Octopus.Server.MessageContracts.Features.Kubernetes.KubernetesTinyTypes;

namespace Octopus.Observability.MessageContracts.Features.Kubernetes;

/// <summary>A resource of an Argo CD application that exists in the cluster.</summary>
public class ArgoCDApplicationPresentResourceResource
{
    /// <summary>
    /// Values are stored as given, with no checks.
    /// </summary>
    public ArgoCDApplicationPresentResourceResource(KubernetesMonitoredResourceId resourceUid, KubernetesResourceName name, KubernetesNamespace? kubernetesNamespace,
        GroupVersionKindResource groupVersionKind, ResourceStatusResource status, ResourceSyncStatusResource syncStatus)
    {
        ResourceUid = resourceUid;
        Name = name;
        KubernetesNamespace = kubernetesNamespace;
        GroupVersionKind = groupVersionKind;
        Status = status;
        SyncStatus = syncStatus;
    }

    /// <summary>
    /// Has the same type as a child resource's ParentResourceUid and RootParentResourceUid, so a
    /// child's parent links can name this resource.
    /// </summary>
    [Required] public KubernetesMonitoredResourceId ResourceUid { get; set; }

    [Required] public KubernetesResourceName Name { get; set; }

    [Optional] public KubernetesNamespace? KubernetesNamespace { get; set; }

    [Required] public GroupVersionKindResource GroupVersionKind { get; set; }

    /// <summary>
    /// Status describes the resource's state. SyncStatus is kept separately, and only this present
    /// form carries it.
    /// </summary>
    [Required] public ResourceStatusResource Status { get; set; }

    [Required] public ResourceSyncStatusResource SyncStatus { get; set; }
}
