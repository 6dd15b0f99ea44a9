/*
 * Event reporting that a package lock on a machine was released for a step. It is identified by
 * the process, step and per-machine release execution ids, and mirrors the failed event without
 * the error.
 */
using Octopus.Server.ExecutionsV2.MessageContracts.ServiceBus.TinyType;
using Octopus.Server.MessageContracts;

namespace Octopus.Server.ExecutionsV2.MessageContracts.ServiceBus.PackageAcquisition;

[MessageContract]
public class ReleasePackageLockSuccessfulEvent(
    ProcessExecutionId processExecutionId,
    StepExecutionId stepExecutionId,
    ReleasePackageLockMachineExecutionId releasePackageLockMachineExecutionId
)
    : IEvent, IHaveStepExecutionId, IHaveProcessExecutionId
{
    public ProcessExecutionId ProcessExecutionId { get; } = processExecutionId;
    public StepExecutionId StepExecutionId { get; } = stepExecutionId;
    public ReleasePackageLockMachineExecutionId ReleasePackageLockMachineExecutionId { get; } = releasePackageLockMachineExecutionId;
}
