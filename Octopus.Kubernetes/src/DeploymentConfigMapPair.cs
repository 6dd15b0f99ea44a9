/*
 * Groups a deployment-like resource with a ConfigMap so the two travel together; both are set once
 * in the constructor and exposed read-only.
 */
using Octopus.Kubernetes.Resources.Configmap;
using Octopus.Kubernetes.Resources.Deployment;

namespace Octopus.Kubernetes
{
    internal class DeploymentConfigMapPair
    {
        public DeploymentConfigMapPair(ICommonBase<ICommonBaseSpec> deployment, ConfigMap configMap)
        {
            Deployment = deployment;
            ConfigMap = configMap;
        }

        public ICommonBase<ICommonBaseSpec> Deployment { get; }
        public ConfigMap ConfigMap { get; }
    }
}
