/*
 * Side effect requesting that a package lock be released on one destination machine for a step. It
 * holds the machine, the process and step ids, a correlation id, a task id and the per-machine
 * release execution id. That same id appears on ReleasePackageLockSuccessfulEvent and
 * ReleasePackageLockFailedEvent.
 */
using Octopus.Server.ExecutionsV2.MessageContracts.ServiceBus.TinyType;
using Octopus.Server.MessageContracts;
using Octopus.Server.MessageContracts.Diagnostics;
using Octopus.ServiceBus.Abstractions;

namespace Octopus.Server.ExecutionsV2.MessageContracts.ServiceBus.PackageAcquisition;

public class ReleasePackageLockSideEffect(
    ExecutionsMachineDto destinationMachineDto,
    ProcessExecutionId processExecutionId,
    StepExecutionId stepExecutionId,
    CorrelationId correlationId,
    string taskId,
    ReleasePackageLockMachineExecutionId releasePackageLockMachineExecutionId
)
    : ISideEffect, IHaveStepExecutionId, IHaveProcessExecutionId
{
    /// <summary>
    /// This is the only field naming where the release happens; the worker variant holds an
    /// ExecutionsWorkerDto instead.
    /// </summary>
    public ExecutionsMachineDto DestinationMachineDto { get; } = destinationMachineDto;
    public ProcessExecutionId ProcessExecutionId { get; } = processExecutionId;
    public StepExecutionId StepExecutionId { get; } = stepExecutionId;
    public CorrelationId CorrelationId { get; } = correlationId;
    public string TaskId { get; } = taskId;
    public ReleasePackageLockMachineExecutionId ReleasePackageLockMachineExecutionId { get; } = releasePackageLockMachineExecutionId;
}
