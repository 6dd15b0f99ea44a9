/*
 * Abstract base for a resource expected to exist for an application instance: its Kubernetes name
 * and namespace, its optional group, version and kind, the owning application instance, its
 * resource source and a last update time. The two constructors differ only in whether
 * GroupVersionKind is set. In this code ArgoCDDesiredResource and KubernetesDesiredResource derive
 * from it.
 */
using NodaTime;
using Octopus.Observability.MessageContracts.Features.Kubernetes;
using Octopus.Server.MessageContracts.Features.Kubernetes.KubernetesTinyTypes;

namespace Octopus.Observability.Models
{
    public abstract class DesiredResource
    {
        /// <summary>
        /// Leaves GroupVersionKind null, so code reading Group or Kind from a resource built this
        /// way must handle null.
        /// </summary>
        protected DesiredResource(DesiredResourceId id, KubernetesResourceName name, KubernetesNamespace kubernetesNamespace, ApplicationInstanceId applicationInstanceId, ResourceSourceId resourceSourceId, Instant lastUpdated)
        {
            Id = id;
            Name = name;
            KubernetesNamespace = kubernetesNamespace;
            GroupVersionKind = null;
            ApplicationInstanceId = applicationInstanceId;
            ResourceSourceId = resourceSourceId;
            LastUpdated = lastUpdated;
        }
        
        
        /// <summary>
        /// Public, but reachable only through a derived constructor because the class is abstract.
        /// </summary>
        public DesiredResource(DesiredResourceId id, KubernetesResourceName name, KubernetesNamespace kubernetesNamespace, GroupVersionKind groupVersionKind, ApplicationInstanceId applicationInstanceId, ResourceSourceId resourceSourceId, Instant lastUpdated)
        {
            Id = id;
            Name = name;
            KubernetesNamespace = kubernetesNamespace;
            GroupVersionKind = groupVersionKind;
            ApplicationInstanceId = applicationInstanceId;
            ResourceSourceId = resourceSourceId;
            LastUpdated = lastUpdated;
        }   
        
        public DesiredResourceId Id { get; private set; }
        public KubernetesResourceName Name { get; private set; }
        public KubernetesNamespace KubernetesNamespace { get; private set; }
        public GroupVersionKind GroupVersionKind { get; private set; }
        public ApplicationInstanceId ApplicationInstanceId { get; private set; }
        public ResourceSourceId ResourceSourceId { get; private set; }

        public Instant LastUpdated { get; private set; }
        
        /// <summary>
        /// Neither constructor assigns this, so it is null on a new instance.
        /// </summary>
        public byte[] DataVersion { get; private set; }
    }
} 
