/*
 * Contract describing a resource by its desired id, name, group-version-kind, status and an
 * optional sync status, with an optional namespace.
 */
using System.ComponentModel.DataAnnotations;
using Octopus.Server.MessageContracts.Attributes;
using Octopus.Server.MessageContracts.Features.Kubernetes.KubernetesTinyTypes;

namespace Octopus.Observability.MessageContracts.Features.Kubernetes;

public class MissingMonitoredResourceResource
{
    protected MissingMonitoredResourceResource()
    {
    }

    /// <summary>
    /// KubernetesNamespace is not a constructor parameter and stays null unless set afterwards;
    /// syncStatus may be passed as null.
    /// </summary>
    public MissingMonitoredResourceResource(DesiredResourceId desiredResourceId, KubernetesResourceName name, GroupVersionKindResource groupVersionKind,
        ResourceStatusResource resourceStatus, ResourceSyncStatusResource? syncStatus)
    {
        DesiredResourceId = desiredResourceId;
        Name = name;
        GroupVersionKind = groupVersionKind;
        ResourceStatus = resourceStatus;
        SyncStatus = syncStatus;
    }

    /// <summary>
    /// All setters are public, so any field may be replaced after construction.
    /// </summary>
    [Required]
    public DesiredResourceId DesiredResourceId { get; set; }
    
    [Required]
    public KubernetesResourceName Name { get; set; }
    
    [Optional]
    public KubernetesNamespace? KubernetesNamespace { get; set; }
    
    [Required]
    public GroupVersionKindResource GroupVersionKind { get; set; }
    
    [Required]
    public ResourceStatusResource ResourceStatus { get; set; }
    
    [Required]
    public ResourceSyncStatusResource? SyncStatus { get; set; }
}
