/*
 * Endpoint for an agent installed in a cluster; it polls the server (TentacleActive) but reports
 * its own target type, not one named after its style.
 */
using Octopus.Server.Extensibility.Sashimi.Server.Contracts;
using Octopus.Server.MessageContracts.Features.Machines;

namespace Octopus.Core.Model.Machines.Endpoints;

/// <summary>A Kubernetes agent installed in a cluster, which polls the server.</summary>
public class KubernetesTentacleEndpoint(KubernetesAgentDetails? kubernetesAgentDetails) : Endpoint
{
    /// <summary>
    /// One shared instance, so every Kubernetes agent endpoint reports the same type object.
    /// </summary>
    public static readonly DeploymentTargetType KubernetesTentacleDeploymentTargetType = new("KubernetesTentacle", "Kubernetes Tentacle");

    public override CommunicationStyle CommunicationStyle => CommunicationStyle.TentacleActive;
    public override DeploymentTargetType DeploymentTargetType => KubernetesTentacleDeploymentTargetType;
    /// <summary>
    /// May be null; holds what was passed at construction, with no public setter.
    /// </summary>
    public KubernetesAgentDetails? KubernetesAgentDetails { get; private set; } = kubernetesAgentDetails;
}
