using Octopus.Server.MessageContracts.Features.Machines;
using Octopus.Server.MessageContracts.Features.Spaces;

namespace Octopus.Server.MessageContracts.Features.Observability;

/// <summary>A Kubernetes monitor: the agent that reports the live status of a deployment target's cluster.</summary>
public class KubernetesMonitorResource(KubernetesMonitorId id, SpaceId spaceId, KubernetesMonitorInstallationId installationId, MachineId machineId)
{
    public KubernetesMonitorId Id { get; } = id;
    public SpaceId SpaceId { get; } = spaceId;
    public KubernetesMonitorInstallationId InstallationId { get; } = installationId;
    public MachineId MachineId { get; } = machineId;
}
