/*
 * Contract for a monitored resource: name, group-version-kind and status, with an optional desired
 * id, own id and parent id.
 */
using System.ComponentModel.DataAnnotations;
using Octopus.Server.MessageContracts.Attributes;
using Octopus.Server.MessageContracts.Features.Kubernetes.KubernetesTinyTypes;

namespace Octopus.Observability.MessageContracts.Features.Kubernetes;

public class MonitoredResourceResource
{
    /// <summary>
    /// Only Name, GroupVersionKind and Status are set here; the three ids and KubernetesNamespace
    /// stay null until assigned.
    /// </summary>
    public MonitoredResourceResource(KubernetesResourceName name, GroupVersionKindResource groupVersionKind, string status)
    {
        Name = name;
        GroupVersionKind = groupVersionKind;
        Status = status;
    }

    protected MonitoredResourceResource()
    {
    }

    [Optional]
    public DesiredResourceId? DesiredResourceId { get; set; }
    
    [Optional]
    public KubernetesMonitoredResourceId? ResourceId { get; set; }
    
    /// <summary>
    /// Same id type as ResourceId, so a parent is named by another resource's
    /// KubernetesMonitoredResourceId.
    /// </summary>
    [Optional]
    public KubernetesMonitoredResourceId? ParentResourceId { get; set; }

    [Required]
    public KubernetesResourceName Name { get; set; }
    
    [Optional]
    public KubernetesNamespace? KubernetesNamespace { get; set; }
    
    [Required]
    public GroupVersionKindResource GroupVersionKind { get; set; }

    [Required]
    public string Status { get; set; }
}
