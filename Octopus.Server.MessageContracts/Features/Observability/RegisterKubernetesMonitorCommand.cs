using Octopus.Server.MessageContracts.Features.Machines;
using Octopus.Server.MessageContracts.Features.Spaces;

namespace Octopus.Server.MessageContracts.Features.Observability;

/// <summary>Registers the Kubernetes monitor installed for a deployment target, replacing the one it had.</summary>
public class RegisterKubernetesMonitorCommand(SpaceId spaceId, KubernetesMonitorInstallationId installationId, MachineId machineId) : ICommand<RegisterKubernetesMonitorCommand, RegisterKubernetesMonitorResponse>, ISpaceScoped
{
    public SpaceId SpaceId { get; } = spaceId;
    public KubernetesMonitorInstallationId InstallationId { get; } = installationId;
    public MachineId MachineId { get; } = machineId;

    /// <summary>Keeps the monitor's existing authentication token instead of issuing a new one.</summary>
    public bool? PreserveAuthenticationToken { get; set; }
}
