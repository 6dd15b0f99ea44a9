/*
 * Abstract base for a monitored resource tied to a desired resource, an application instance and a
 * resource source, with an optional health status, an optional sync status and a last update time.
 * Derived types must pick one of the two constructors: one leaves both statuses null, the other
 * takes them as arguments.
 */
using NodaTime;
using Octopus.Observability.MessageContracts.Features.Kubernetes;

namespace Octopus.Observability.Models
{
    public abstract class AppliedKubernetesMonitoredResource
    {
        /// <summary>
        /// Sets HealthStatus and SyncStatus to null explicitly, so a derived type built this way
        /// starts with no known health or sync state.
        /// </summary>
        protected AppliedKubernetesMonitoredResource(DesiredResourceId desiredResourceId, ApplicationInstanceId applicationInstanceId, ResourceSourceId resourceSourceId, ResourceSourceType resourceSourceType, Instant lastUpdated)
        {
            DesiredResourceId = desiredResourceId;
            HealthStatus = null;
            SyncStatus = null;
            ApplicationInstanceId = applicationInstanceId;
            ResourceSourceId = resourceSourceId;
            ResourceSourceType = resourceSourceType;
            LastUpdated = lastUpdated;
        }

        /// <summary>
        /// Although public, this constructor can only run through a derived type's constructor,
        /// because the class is abstract; null statuses are kept as given.
        /// </summary>
        public AppliedKubernetesMonitoredResource(DesiredResourceId desiredResourceId, HealthStatus? status, SyncStatus? syncStatus, ApplicationInstanceId applicationInstanceId, ResourceSourceId resourceSourceId, ResourceSourceType resourceSourceType, Instant lastUpdated)
        {
            DesiredResourceId = desiredResourceId;
            HealthStatus = status;
            ApplicationInstanceId = applicationInstanceId;
            ResourceSourceId = resourceSourceId;
            ResourceSourceType = resourceSourceType;
            LastUpdated = lastUpdated;
            SyncStatus = syncStatus;
        }
        
        public DesiredResourceId DesiredResourceId { get; private set; }
        public ApplicationInstanceId ApplicationInstanceId { get; private set; }
        public ResourceSourceId ResourceSourceId { get; private set; }
        public ResourceSourceType ResourceSourceType { get; private set; }
        public SyncStatus? SyncStatus { get; private set; }
        public HealthStatus? HealthStatus { get; private set; }
        
        public Instant LastUpdated { get; private set; }
    
        /// <summary>
        /// Neither constructor assigns this, so it stays null until set from outside the
        /// constructors.
        /// </summary>
        public byte[] DataVersion { get; private set; }
    }
}
