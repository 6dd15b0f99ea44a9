/*
 * Event reporting that package locks were released on a package worker. It carries only the
 * process execution id and the release execution id, with no step id and no error.
 */
using Octopus.Server.ExecutionsV2.MessageContracts.ServiceBus.TinyType;
using Octopus.Server.MessageContracts;

namespace Octopus.Server.ExecutionsV2.MessageContracts.ServiceBus.PackageAcquisition.PackageWorker;

[MessageContract]
public class ReleasePackageLocksOnPackageWorkerSuccessfulEvent(
    ProcessExecutionId processExecutionId,
    ReleasePackageLocksOnPackageWorkerExecutionId releasePackageLocksOnPackageWorkerExecutionId
)
    : IEvent, IHaveProcessExecutionId
{
    public ProcessExecutionId ProcessExecutionId { get; } = processExecutionId;
    public ReleasePackageLocksOnPackageWorkerExecutionId ReleasePackageLocksOnPackageWorkerExecutionId { get; } = releasePackageLocksOnPackageWorkerExecutionId;
}
