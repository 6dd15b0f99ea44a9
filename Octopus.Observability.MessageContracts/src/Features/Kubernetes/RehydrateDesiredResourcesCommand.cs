/*
 * Command asking for the desired resources of one Kubernetes monitor installation, in a given
 * space and on a given machine, to be rehydrated. Its generic arguments pair it with
 * RehydrateDesiredResourcesResponse, which carries no data.
 */
using System.ComponentModel.DataAnnotations;
using Octopus.Server.MessageContracts;
using Octopus.Server.MessageContracts.Features.Machines;
using Octopus.Server.MessageContracts.Features.Observability;
using Octopus.Server.MessageContracts.Features.Spaces;

namespace Octopus.Observability.MessageContracts.Features.Kubernetes;

[MessageContract]
public class RehydrateDesiredResourcesCommand : ICommand<RehydrateDesiredResourcesCommand, RehydrateDesiredResourcesResponse>
{
    /// <summary>
    /// Creates an instance with all three ids null; they must be set before the command is sent.
    /// </summary>
    protected RehydrateDesiredResourcesCommand()
    {
    }

    public RehydrateDesiredResourcesCommand(KubernetesMonitorInstallationId kubernetesMonitorInstallationId, SpaceId spaceId, MachineId machineId)
    {
        KubernetesMonitorInstallationId = kubernetesMonitorInstallationId;
        SpaceId = spaceId;
        MachineId = machineId;
    }

    [Required] public KubernetesMonitorInstallationId KubernetesMonitorInstallationId { get; set; }

    [Required] public SpaceId SpaceId { get; set; }
    [Required] public MachineId MachineId { get; set; }
}
