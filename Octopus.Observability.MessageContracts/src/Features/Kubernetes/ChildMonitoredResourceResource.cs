/*
 * Carries one child resource of a monitored tree as a flat entry: it names its root and direct
 * parent by monitored id and holds its status and manifest text.
 */
using System.ComponentModel.DataAnnotations;
using Octopus.Server.MessageContracts.Attributes;
using Octopus.Server.MessageContracts.Features.Kubernetes.KubernetesTinyTypes;

namespace Octopus.Observability.MessageContracts.Features.Kubernetes;

/// <summary>
/// A resource that an applied resource made in the cluster (a pod of a deployment, say), with its
/// direct parent and the applied resource at the root of its tree.
/// </summary>
public class ChildMonitoredResourceResource
{
    /// <summary>
    /// Leaves every required property null (the null! initializers only silence nullability
    /// checks), so whoever uses this constructor must set them before they are read.
    /// </summary>
    protected ChildMonitoredResourceResource()
    {
    }

    /// <summary>
    /// Sets everything except KubernetesNamespace, which stays null unless assigned afterwards.
    /// </summary>
    public ChildMonitoredResourceResource(KubernetesMonitoredResourceId rootParentResourceId, KubernetesMonitoredResourceId parentResourceId,
        KubernetesMonitoredResourceId resourceId, KubernetesResourceName name, GroupVersionKindResource groupVersionKind,
        ResourceStatusResource status, string manifest)
    {
        RootParentResourceId = rootParentResourceId;
        ParentResourceId = parentResourceId;
        ResourceId = resourceId;
        Name = name;
        GroupVersionKind = groupVersionKind;
        Status = status;
        Manifest = manifest;
    }

    [Required] public KubernetesMonitoredResourceId RootParentResourceId { get; set; } = null!;

    [Required] public KubernetesMonitoredResourceId ParentResourceId { get; set; } = null!;

    [Required] public KubernetesMonitoredResourceId ResourceId { get; set; } = null!;

    [Required] public KubernetesResourceName Name { get; set; } = null!;

    /// <summary>
    /// Null here reaches ResourceKey as is, so such a key carries no namespace.
    /// </summary>
    [Optional] public KubernetesNamespace? KubernetesNamespace { get; set; }

    [Required] public GroupVersionKindResource GroupVersionKind { get; set; } = null!;

    [Required] public ResourceStatusResource Status { get; set; } = null!;

    [Required] public string Manifest { get; set; } = null!;
}
