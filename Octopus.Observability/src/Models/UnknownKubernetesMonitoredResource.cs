/*
 * Models an applied Kubernetes resource whose identity is unknown. Unlike the present resource, it
 * carries no name, namespace, monitored-resource id, manifest or patch. It holds only the desired
 * resource, statuses, application instance, source and last update time.
 */
using Octopus.Observability.MessageContracts.Features.Kubernetes;

namespace Octopus.Observability.Models
{
    public class UnknownKubernetesMonitoredResource : AppliedKubernetesMonitoredResource
    {
        /// <summary>
        /// Passes no health or sync status to the base, unlike the public constructor.
        /// </summary>
        private UnknownKubernetesMonitoredResource(DesiredResourceId desiredResourceId,
            ApplicationInstanceId applicationInstanceId,
            ResourceSourceId resourceSourceId,
            ResourceSourceType resourceSourceType,
            NodaTime.Instant lastUpdated
        ) : base(desiredResourceId, applicationInstanceId, resourceSourceId, resourceSourceType, lastUpdated)
        {
        }

        public UnknownKubernetesMonitoredResource(DesiredResourceId desiredResourceId,
            HealthStatus healthStatus,
            SyncStatus syncStatus,
            ApplicationInstanceId applicationInstanceId,
            ResourceSourceId resourceSourceId,
            ResourceSourceType resourceSourceType,
            NodaTime.Instant lastUpdated)
            : base(desiredResourceId, healthStatus, syncStatus, applicationInstanceId, resourceSourceId, resourceSourceType, lastUpdated)
        {
        }
    }
}
