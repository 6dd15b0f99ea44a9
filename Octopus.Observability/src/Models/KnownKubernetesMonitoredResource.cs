/*
 * Abstract layer that adds a Kubernetes name, namespace and group, version and kind to
 * AppliedKubernetesMonitoredResource. Each constructor forwards the shared fields to the matching
 * base constructor and sets the extra ones itself.
 */
using NodaTime;
using Octopus.Observability.MessageContracts.Features.Kubernetes;
using Octopus.Server.MessageContracts.Features.Kubernetes.KubernetesTinyTypes;

namespace Octopus.Observability.Models
{
    public abstract class KnownKubernetesMonitoredResource : AppliedKubernetesMonitoredResource
    {
        /// <summary>
        /// Uses the base overload with null statuses, sets GroupVersionKind to null and leaves
        /// KubernetesNamespace unassigned at its default value.
        /// </summary>
        protected KnownKubernetesMonitoredResource(DesiredResourceId desiredResourceId, ApplicationInstanceId applicationInstanceId, ResourceSourceId resourceSourceId, ResourceSourceType resourceSourceType, Instant lastUpdated, KubernetesResourceName name) : base(desiredResourceId, applicationInstanceId, resourceSourceId, resourceSourceType, lastUpdated)
        {
            Name = name;
            GroupVersionKind = null;
        }

        /// <summary>
        /// Passes both statuses through to the base constructor unchanged, including null.
        /// </summary>
        public KnownKubernetesMonitoredResource(DesiredResourceId desiredResourceId, KubernetesResourceName name,
            KubernetesNamespace kubernetesNamespace,
            GroupVersionKind groupVersionKind,
            HealthStatus? healthStatus, SyncStatus? syncStatus, ApplicationInstanceId applicationInstanceId,
            ResourceSourceId resourceSourceId,
            ResourceSourceType resourceSourceType, Instant lastUpdated) : base(desiredResourceId, healthStatus, syncStatus, applicationInstanceId, resourceSourceId, resourceSourceType, lastUpdated)
        {
            Name = name;
            KubernetesNamespace = kubernetesNamespace;
            GroupVersionKind = groupVersionKind;
        }

        public KubernetesResourceName Name { get; private set; }
        public KubernetesNamespace KubernetesNamespace { get; private set; }
        public GroupVersionKind GroupVersionKind { get; private set; }
    }
}
