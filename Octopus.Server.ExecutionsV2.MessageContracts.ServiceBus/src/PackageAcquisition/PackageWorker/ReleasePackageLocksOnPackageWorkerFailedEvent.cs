/*
 * Event raised when releasing package locks on a package worker fails. Unlike the per-machine lock
 * events it has no step id: it carries only the process id, the id of this release execution and
 * the known error.
 */
using Octopus.Common.MessageContracts.ServiceBus;
using Octopus.Server.ExecutionsV2.MessageContracts.ServiceBus.TinyType;
using Octopus.Server.MessageContracts;

namespace Octopus.Server.ExecutionsV2.MessageContracts.ServiceBus.PackageAcquisition.PackageWorker;

[MessageContract]
public class ReleasePackageLocksOnPackageWorkerFailedEvent(
    ProcessExecutionId processExecutionId,
    ReleasePackageLocksOnPackageWorkerExecutionId releasePackageLocksOnPackageWorkerExecutionId,
    KnownExecutionErrorDto exception
)
    : IEvent, IHaveProcessExecutionId
{
    public ProcessExecutionId ProcessExecutionId { get; } = processExecutionId;
    public ReleasePackageLocksOnPackageWorkerExecutionId ReleasePackageLocksOnPackageWorkerExecutionId { get; } = releasePackageLocksOnPackageWorkerExecutionId;
    /// <summary>
    /// The error is exposed under the name Exception, although its type is KnownExecutionErrorDto.
    /// </summary>
    public KnownExecutionErrorDto Exception { get; } = exception;
}
