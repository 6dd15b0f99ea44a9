namespace Octopus.Kubernetes.ActionHandler
{
    /// <summary>
    /// The deploy-containers step. The step handlers load the scripts they send from the ".Scripts."
    /// resources beside this type.
    /// </summary>
    internal class KubernetesDeployContainersActionHandler
    {
    }
}
