/*
 * Holds the status and sync status of a desired resource reported as unknown. It is keyed only by
 * the desired resource id, with no name or manifest.
 */
using System.ComponentModel.DataAnnotations;

namespace Octopus.Observability.MessageContracts.Features.Kubernetes;

public class UnknownMonitoredResourceResource
{
    /// <summary>
    /// Creates an instance with all three properties null.
    /// </summary>
    protected UnknownMonitoredResourceResource()
    {
    }

    public UnknownMonitoredResourceResource(DesiredResourceId desiredResourceId, ResourceStatusResource resourceStatus, ResourceSyncStatusResource syncStatus)
    {
        DesiredResourceId = desiredResourceId;
        ResourceStatus = resourceStatus;
        SyncStatus = syncStatus;
    }

    [Required] 
    public DesiredResourceId DesiredResourceId { get; set; }

    [Required] 
    public ResourceStatusResource ResourceStatus { get; set; }

    [Required] 
    public ResourceSyncStatusResource SyncStatus { get; set; }
}
