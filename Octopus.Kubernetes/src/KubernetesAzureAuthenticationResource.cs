/*
 * API-facing Azure authentication shape with the same three Azure fields and the same
 * AuthenticationType value as the domain class.
 */
using Octopus.Extensibility.Actions.Domain.Accounts;

namespace Octopus.Kubernetes
{
    public class KubernetesAzureAuthenticationResource
        : KubernetesStandardAccountAuthenticationResource
    {
        public string ClusterName { get; set; }
        public string ClusterResourceGroup { get; set; }
        public string AdminLogin { get; set; }

        public override string AuthenticationType =>
            $"{MultipleAccountType.KubernetesAzure}";
    }
}
