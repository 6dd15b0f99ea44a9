/*
 * Holds a deployment-like resource together with a Secret; both references are fixed at
 * construction and exposed through getter-only properties.
 */
using Octopus.Kubernetes.Resources;
using Octopus.Kubernetes.Resources.Deployment;

namespace Octopus.Kubernetes
{
    internal class DeploymentSecretPair
    {
        public DeploymentSecretPair(ICommonBase<ICommonBaseSpec> deployment, Secret secret)
        {
            Deployment = deployment;
            Secret = secret;
        }

        public ICommonBase<ICommonBaseSpec> Deployment { get; }
        public Secret Secret { get; }
    }
}
