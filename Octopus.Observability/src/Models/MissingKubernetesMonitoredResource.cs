/*
 * Concrete KnownKubernetesMonitoredResource with no members of its own; both constructors only
 * forward to the base class. The two constructors differ in whether namespace, group, version and
 * kind, and statuses are supplied.
 */
using NodaTime;
using Octopus.Observability.MessageContracts.Features.Kubernetes;
using Octopus.Server.MessageContracts.Features.Kubernetes.KubernetesTinyTypes;

namespace Octopus.Observability.Models
{
    public class MissingKubernetesMonitoredResource : KnownKubernetesMonitoredResource
    {
        /// <summary>
        /// Private, so only this class can use it; the result has null statuses, a null
        /// GroupVersionKind and a default KubernetesNamespace.
        /// </summary>
        private MissingKubernetesMonitoredResource(DesiredResourceId desiredResourceId,
            ApplicationInstanceId applicationInstanceId, ResourceSourceId resourceSourceId,
            ResourceSourceType resourceSourceType, Instant lastUpdated, KubernetesResourceName name) : base(
            desiredResourceId, applicationInstanceId, resourceSourceId, resourceSourceType, lastUpdated, name)
        {
        }

        /// <summary>
        /// Public path that carries namespace, group, version and kind, and the given health and
        /// sync statuses.
        /// </summary>
        public MissingKubernetesMonitoredResource(DesiredResourceId desiredResourceId, KubernetesResourceName name,
            KubernetesNamespace kubernetesNamespace,
            GroupVersionKind groupVersionKind,
            HealthStatus? healthStatus, SyncStatus? syncStatus, ApplicationInstanceId applicationInstanceId,
            ResourceSourceId resourceSourceId,
            ResourceSourceType resourceSourceType, Instant lastUpdated) : base(desiredResourceId, name,
            kubernetesNamespace, groupVersionKind, healthStatus, syncStatus, applicationInstanceId, resourceSourceId,
            resourceSourceType, lastUpdated)
        {
        }
    }
}
