/*
 * A side effect aimed at one machine, carrying its MachineId, the machine, action and step
 * execution ids, and an ActionId string. DeploymentTargetOnBehalfOf is the only nullable member.
 */
using Octopus.ServiceBus.Abstractions;
using Octopus.Server.ExecutionsV2.MessageContracts.ServiceBus.TinyType;
using Octopus.Server.MessageContracts.Features.Machines;

namespace Octopus.Server.ExecutionsV2.MessageContracts.ServiceBus
{
    public interface IMachineSideEffect : ISideEffect
    {
        MachineId MachineId { get; }
        MachineExecutionId MachineExecutionId { get; }
        ActionExecutionId ActionExecutionId { get; }
        StepExecutionId StepExecutionId { get; }
        string ActionId { get; }
        MachineId? DeploymentTargetOnBehalfOf { get; }
    }
}
