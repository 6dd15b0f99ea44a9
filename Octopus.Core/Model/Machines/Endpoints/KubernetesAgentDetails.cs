namespace Octopus.Core.Model.Machines.Endpoints;

/// <summary>What a Kubernetes agent tells of itself: its version and its Kubernetes monitor's state.</summary>
public class KubernetesAgentDetails
{
    public string? AgentVersion { get; set; }
    public bool KubernetesMonitorEnabled { get; set; }
    public string KubernetesMonitorStatus { get; set; } = "NotRegistered";
}
