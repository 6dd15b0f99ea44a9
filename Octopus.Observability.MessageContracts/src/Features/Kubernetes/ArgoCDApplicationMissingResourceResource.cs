/*
 * Describes a resource by name, optional namespace and group-version-kind. Unlike the present and
 * child forms, it has no uid and no status.
 */
using System.ComponentModel.DataAnnotations;
using Octopus.Server.MessageContracts.Attributes;
using Octopus.Server.MessageContracts.Features.Kubernetes.KubernetesTinyTypes;

namespace Octopus.Observability.MessageContracts.Features.Kubernetes;

/// <summary>A resource that an Argo CD application wants but the cluster does not have.</summary>
public class ArgoCDApplicationMissingResourceResource
{
    /// <summary>
    /// Nothing is validated here. Required is only checked if the caller runs data-annotation
    /// validation.
    /// </summary>
    public ArgoCDApplicationMissingResourceResource(KubernetesResourceName name, KubernetesNamespace? kubernetesNamespace, GroupVersionKindResource groupVersionKind)
    {
        Name = name;
        KubernetesNamespace = kubernetesNamespace;
        GroupVersionKind = groupVersionKind;
    }

    [Required] public KubernetesResourceName Name { get; set; }

    /// <summary>
    /// Optional and nullable, so it is left null where the resource has no namespace.
    /// </summary>
    [Optional] public KubernetesNamespace? KubernetesNamespace { get; set; }

    [Required] public GroupVersionKindResource GroupVersionKind { get; set; }
}
