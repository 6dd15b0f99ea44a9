using System.ComponentModel.DataAnnotations;
using Octopus.Server.MessageContracts.Attributes;
using Octopus.Server.MessageContracts.Features.Kubernetes.KubernetesTinyTypes;

namespace Octopus.Observability.MessageContracts.Features.Kubernetes;

/// <summary>
/// A resource that one of an Argo CD application's resources made in the cluster, with its parent
/// and root, so the tree can be rebuilt from a flat list.
/// </summary>
public class ArgoCDApplicationChildResourceResource
{
    public ArgoCDApplicationChildResourceResource(KubernetesMonitoredResourceId resourceUid, KubernetesMonitoredResourceId parentResourceUid,
        KubernetesMonitoredResourceId rootParentResourceUid, KubernetesResourceName name, KubernetesNamespace? kubernetesNamespace,
        GroupVersionKindResource groupVersionKind, ResourceStatusResource status)
    {
        ResourceUid = resourceUid;
        ParentResourceUid = parentResourceUid;
        RootParentResourceUid = rootParentResourceUid;
        Name = name;
        KubernetesNamespace = kubernetesNamespace;
        GroupVersionKind = groupVersionKind;
        Status = status;
    }

    [Required] public KubernetesMonitoredResourceId ResourceUid { get; set; }

    [Required] public KubernetesMonitoredResourceId ParentResourceUid { get; set; }

    [Required] public KubernetesMonitoredResourceId RootParentResourceUid { get; set; }

    [Required] public KubernetesResourceName Name { get; set; }

    [Optional] public KubernetesNamespace? KubernetesNamespace { get; set; }

    [Required] public GroupVersionKindResource GroupVersionKind { get; set; }

    [Required] public ResourceStatusResource Status { get; set; }
}
