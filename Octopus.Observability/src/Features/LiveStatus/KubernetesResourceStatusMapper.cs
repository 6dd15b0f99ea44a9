/*
 * Extension methods that turn stored health and sync status codes into the Kubernetes resource
 * status types. NotApplicable health is presented as Available, while other health codes and all
 * sync codes convert directly.
 */
using NodaTime;
using Octopus.Core.Features.Kubernetes;
using Octopus.Observability.Models;
using Octopus.Server.MessageContracts.Features.Kubernetes.KubernetesTinyTypes;

namespace Octopus.Observability.Features.LiveStatus;

public static class KubernetesResourceStatusMapper
{
    public static KubernetesResourceHealthStatus MapHealthStatus(this HealthStatus status, Instant now, Instant lastUpdated)
    {
        // Staleness is checked first, so a stale resource reports Stale whatever its health code
        // is.
        if (StaleResourceCalculator.IsStaleResource(now, lastUpdated))
            return KubernetesResourceHealthStatus.Stale;
        
        return status.Code switch
        {
            HealthStatusCode.NotApplicable => "Available".ToKubernetesResourceHealthStatus(),
            _ => status.Code.ToKubernetesResourceHealthStatus()
        };
    }
    
    public static KubernetesResourceSyncStatus MapSyncStatus(this SyncStatus status) => status.Code.ToKubernetesResourceSyncStatus();
}
