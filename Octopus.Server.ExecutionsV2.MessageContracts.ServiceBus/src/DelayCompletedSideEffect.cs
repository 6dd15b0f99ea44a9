/*
 * Immutable side-effect message reporting that the delay named by its DelayExecutionId has
 * finished, together with the process, step and machine executions it belongs to. All four values
 * come from the primary constructor and never change.
 */
using Octopus.ServiceBus.Abstractions;
using Octopus.Server.ExecutionsV2.MessageContracts.ServiceBus.TinyType;

namespace Octopus.Server.ExecutionsV2.MessageContracts.ServiceBus
{
    public class DelayCompletedSideEffect(
        DelayExecutionId delayExecutionId,
        ProcessExecutionId processExecutionId,
        StepExecutionId stepExecutionId,
        MachineExecutionId machineExecutionId)
        : ISideEffect,
        IHaveProcessExecutionId,
        IHaveStepExecutionId,
        ICanHaveMachineExecutionId
    {
        public DelayExecutionId DelayExecutionId { get; } = delayExecutionId;

        public ProcessExecutionId ProcessExecutionId { get; } = processExecutionId;

        public StepExecutionId StepExecutionId { get; } = stepExecutionId;

        public MachineExecutionId MachineExecutionId { get; } = machineExecutionId;
    }
}
