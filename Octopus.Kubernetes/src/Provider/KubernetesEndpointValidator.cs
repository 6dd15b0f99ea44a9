using FluentValidation;

namespace Octopus.Kubernetes.Provider
{
    /// <summary>
    /// Checks a Kubernetes target before it is saved: it needs a way to sign in, and a cluster URL
    /// unless the cloud account finds the cluster by its name.
    /// </summary>
    class KubernetesEndpointValidator : AbstractValidator<KubernetesEndpointResource>
    {
        public KubernetesEndpointValidator()
        {
            RuleFor(r => r.Authentication)
                .NotNull()
                .WithMessage("Please select an authentication method.");

            RuleFor(r => r.ClusterUrl)
                .NotEmpty()
                .WithMessage("Please enter the Kubernetes cluster URL.")
                .When(r => r.Authentication is not (KubernetesAwsAuthenticationResource or KubernetesAzureAuthenticationResource or KubernetesGoogleCloudAuthenticationResource));
        }
    }
}
