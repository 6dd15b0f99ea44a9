namespace Octopus.Core.Features.AgentCapabilities;

public static class KubernetesAgentDeploymentTargetTypeExtensions
{
    /// <summary>The Kubernetes Tentacle's target type id under the name it is known by, KubernetesAgent; other ids as they are.</summary>
    public static string UseKubernetesAgentInsteadOfKubernetesTentacle(this string deploymentTargetTypeId)
        => deploymentTargetTypeId == "KubernetesTentacle" ? "KubernetesAgent" : deploymentTargetTypeId;
}
