/*
 * Registers a deep cloner for deployment action containers, marked with DefaultDeepCloner, that
 * adds nothing to its base class.
 */
using Octopus.Data.Model.Cloning;
using Octopus.Server.Extensibility.Sashimi.Server.Contracts.Endpoints;

namespace Octopus.Kubernetes.Provider
{
    [DefaultDeepCloner]
    class KubernetesDeploymentActionContainerDeepCloner : DeploymentActionContainerDeepCloner
    {
        
    }
}
