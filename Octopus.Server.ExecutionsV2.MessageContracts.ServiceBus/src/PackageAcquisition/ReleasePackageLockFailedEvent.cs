/*
 * Event reporting that releasing a package lock on a machine failed for a step. It names the
 * process, the step and the per-machine release execution, and carries the known error. The
 * package-worker variant of this event has no step id.
 */
using Octopus.Common.MessageContracts.ServiceBus;
using Octopus.Server.ExecutionsV2.MessageContracts.ServiceBus.TinyType;
using Octopus.Server.MessageContracts;

namespace Octopus.Server.ExecutionsV2.MessageContracts.ServiceBus.PackageAcquisition;

[MessageContract]
public class ReleasePackageLockFailedEvent(
    ProcessExecutionId processExecutionId,
    StepExecutionId stepExecutionId,
    ReleasePackageLockMachineExecutionId releasePackageLockMachineExecutionId,
    KnownExecutionErrorDto exception
)
    : IEvent, IHaveStepExecutionId, IHaveProcessExecutionId
{
    public ProcessExecutionId ProcessExecutionId { get; } = processExecutionId;
    public StepExecutionId StepExecutionId { get; } = stepExecutionId;
    public ReleasePackageLockMachineExecutionId ReleasePackageLockMachineExecutionId { get; } = releasePackageLockMachineExecutionId;
    public KnownExecutionErrorDto Exception { get; } = exception;
}
