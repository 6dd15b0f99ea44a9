/*
 * Command, sent rather than published because it implements ICommand, asking for a check that an
 * execution finished within its timeout. It identifies the execution down to the machine level. It
 * also adds an action timeout ID, the optional action ID and the machine acted on behalf of.
 */
using NServiceBus;
using Octopus.Server.ExecutionsV2.MessageContracts.ServiceBus.TinyType;
using Octopus.Server.MessageContracts.Features.Machines;

namespace Octopus.Server.ExecutionsV2.MessageContracts.ServiceBus
{
    public class VerifyExecutionCompletedWithinTimeoutCommand(
        ProcessExecutionId processExecutionId,
        StepExecutionId stepExecutionId,
        MachineExecutionId machineExecutionId,
        ActionTimeoutExecutionId actionTimeoutExecutionId,
        string? actionId,
        MachineId deploymentTargetOnBehalfOf)
        : ICommand, IHaveProcessExecutionId, IHaveStepExecutionId, ICanHaveMachineExecutionId
    {
        public ProcessExecutionId ProcessExecutionId { get; } = processExecutionId;
        public StepExecutionId StepExecutionId { get; } = stepExecutionId;
        public MachineExecutionId MachineExecutionId { get; } = machineExecutionId;
        public ActionTimeoutExecutionId ActionTimeoutExecutionId { get; } = actionTimeoutExecutionId;
        public string? ActionId { get; } = actionId;
        public MachineId DeploymentTargetOnBehalfOf { get; } = deploymentTargetOnBehalfOf;
    }
}
