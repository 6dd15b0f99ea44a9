/*
 * Side effect carrying only a process execution id and a step execution id. Unlike the lock
 * release side effects, it has no correlation id or task id.
 */
using Octopus.Server.ExecutionsV2.MessageContracts.ServiceBus.TinyType;
using Octopus.ServiceBus.Abstractions;

namespace Octopus.Server.ExecutionsV2.MessageContracts.ServiceBus.PackageAcquisition;

public class StartV1PackageAcquisitionInV2SideEffect(
    ProcessExecutionId processExecutionId,
    StepExecutionId stepExecutionId
) : ISideEffect, IHaveProcessExecutionId, IHaveStepExecutionId
{
    public ProcessExecutionId ProcessExecutionId { get; } = processExecutionId;
    public StepExecutionId StepExecutionId { get; } = stepExecutionId;
}
