/*
 * Overall status summary for a live status reply: status, health and sync text plus a NodaTime
 * Instant of the last update.
 */
using System.ComponentModel.DataAnnotations;
using NodaTime;

namespace Octopus.Observability.MessageContracts.Features.Kubernetes;

public class LiveStatusSummaryResource
{
    protected LiveStatusSummaryResource()
    {
    }

    /// <summary>
    /// All four values are set only here, as the setters are private; the protected constructor
    /// leaves the strings null.
    /// </summary>
    public LiveStatusSummaryResource(string status, string healthStatus, string syncStatus, Instant lastUpdated)
    {
        Status = status;
        HealthStatus = healthStatus;
        SyncStatus = syncStatus;
        LastUpdated = lastUpdated;
    }

    [Required]
    public string Status { get; private set; }
    
    [Required]
    public string HealthStatus { get; private set; }
    
    [Required]
    public string SyncStatus { get; private set; }
    
    [Required]
    public Instant LastUpdated { get; private set; }
}
