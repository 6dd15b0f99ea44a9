/*
 * Describes a monitored resource found on the cluster: the desired resource id it belongs to, its
 * monitored id, name, type, status, sync status and manifest. KubernetesNamespace is the only
 * optional property and is not set by the constructor.
 */
using System.ComponentModel.DataAnnotations;
using Octopus.Server.MessageContracts.Attributes;
using Octopus.Server.MessageContracts.Features.Kubernetes.KubernetesTinyTypes;

namespace Octopus.Observability.MessageContracts.Features.Kubernetes;

public class PresentMonitoredResourceResource
{
    /// <summary>
    /// Leaves every property unset, so the required properties stay null until a caller assigns
    /// them.
    /// </summary>
    protected PresentMonitoredResourceResource()
    {
    }

    public PresentMonitoredResourceResource(DesiredResourceId desiredResourceId, KubernetesMonitoredResourceId resourceId, KubernetesResourceName name, GroupVersionKindResource groupVersionKind, ResourceStatusResource status, ResourceSyncStatusResource syncStatus, ManifestWithSensitiveValues manifest)
    {
        DesiredResourceId = desiredResourceId;
        ResourceId = resourceId;
        Name = name;
        GroupVersionKind = groupVersionKind;
        Status = status;
        SyncStatus = syncStatus;
        Manifest = manifest;
    }

    [Required] public KubernetesMonitoredResourceId ResourceId { get; set; }

    [Required] public DesiredResourceId DesiredResourceId { get; set; }

    [Required] public ManifestWithSensitiveValues Manifest { get; set; }

    [Required] public KubernetesResourceName Name { get; set; }

    /// <summary>
    /// Not set by the public constructor; callers assign it afterwards, and it stays null
    /// otherwise.
    /// </summary>
    [Optional] public KubernetesNamespace? KubernetesNamespace { get; set; }

    [Required] public GroupVersionKindResource GroupVersionKind { get; set; }

    [Required] public ResourceStatusResource Status { get; set; }

    [Required] public ResourceSyncStatusResource SyncStatus { get; set; }
}
