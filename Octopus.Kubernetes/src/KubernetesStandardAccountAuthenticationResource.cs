/*
 * Carries an AccountId, with AuthenticationType fixed to the KubernetesStandard enum name and no
 * setter.
 */
using Octopus.Extensibility.Actions.Domain.Accounts;

namespace Octopus.Kubernetes
{
    public class KubernetesStandardAccountAuthenticationResource : IEndpointWithMultipleAuthenticationResource
    {
        public string AccountId { get; set; }

        public virtual string AuthenticationType { get => MultipleAccountType.KubernetesStandard.ToString(); }
    }
}
