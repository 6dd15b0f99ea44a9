/*
 * Desired resource kind with no members of its own; both constructors only forward their arguments
 * to DesiredResource.
 */
using NodaTime;
using Octopus.Observability.MessageContracts.Features.Kubernetes;
using Octopus.Server.MessageContracts.Features.Kubernetes.KubernetesTinyTypes;

namespace Octopus.Observability.Models
{
    public class ArgoCDDesiredResource : DesiredResource
    {
        /// <summary>
        /// Forwards to the base overload that leaves GroupVersionKind null; being private, it can
        /// be called only from inside this class.
        /// </summary>
        private ArgoCDDesiredResource(DesiredResourceId id, KubernetesResourceName name, KubernetesNamespace kubernetesNamespace, ApplicationInstanceId applicationInstanceId, ResourceSourceId resourceSourceId, Instant lastUpdated) : base(id, name, kubernetesNamespace, applicationInstanceId, resourceSourceId, lastUpdated)
        {
        }

        /// <summary>
        /// Public path, which does record the GroupVersionKind.
        /// </summary>
        public ArgoCDDesiredResource(DesiredResourceId id, KubernetesResourceName name,
            KubernetesNamespace kubernetesNamespace, GroupVersionKind groupVersionKind, ApplicationInstanceId applicationInstanceId, ResourceSourceId resourceSourceId, Instant lastUpdated) :
            base(id, name, kubernetesNamespace, groupVersionKind, applicationInstanceId, resourceSourceId, lastUpdated)
        {
        }
    }
}
