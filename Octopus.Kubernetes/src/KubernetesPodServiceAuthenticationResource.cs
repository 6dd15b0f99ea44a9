/*
 * Carries a TokenPath, with AuthenticationType fixed to the KubernetesPodService enum name and no
 * setter.
 */
using Octopus.Extensibility.Actions.Domain.Accounts;

namespace Octopus.Kubernetes
{
    public class KubernetesPodServiceAuthenticationResource : IEndpointWithMultipleAuthenticationResource
    {
        public string TokenPath { get; set; }

        public string AuthenticationType { get => MultipleAccountType.KubernetesPodService.ToString(); }
    }
}
