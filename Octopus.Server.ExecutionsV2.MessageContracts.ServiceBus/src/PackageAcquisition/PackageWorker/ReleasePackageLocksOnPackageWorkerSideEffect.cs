/*
 * Side effect asking for package locks to be released on a package worker. It carries the worker,
 * the process execution id, a correlation id, a task id and the release execution id. The
 * successful and failed events in this namespace use that same release execution id type.
 */
using Octopus.Server.ExecutionsV2.MessageContracts.ServiceBus.TinyType;
using Octopus.Server.MessageContracts;
using Octopus.Server.MessageContracts.Diagnostics;
using Octopus.ServiceBus.Abstractions;

namespace Octopus.Server.ExecutionsV2.MessageContracts.ServiceBus.PackageAcquisition.PackageWorker;

public class ReleasePackageLocksOnPackageWorkerSideEffect(
    ExecutionsWorkerDto workerDto,
    ProcessExecutionId processExecutionId,
    CorrelationId correlationId,
    string taskId,
    ReleasePackageLocksOnPackageWorkerExecutionId releasePackageLocksOnPackageWorkerExecutionId
)
    : ISideEffect, IHaveProcessExecutionId
{
    public ExecutionsWorkerDto WorkerDto { get; } = workerDto;
    public ProcessExecutionId ProcessExecutionId { get; } = processExecutionId;
    public CorrelationId CorrelationId { get; } = correlationId;
    /// <summary>
    /// TaskId is a plain string rather than a tiny type like the other ids, so any string is
    /// accepted.
    /// </summary>
    public string TaskId { get; } = taskId;
    public ReleasePackageLocksOnPackageWorkerExecutionId ReleasePackageLocksOnPackageWorkerExecutionId { get; } = releasePackageLocksOnPackageWorkerExecutionId;
}
