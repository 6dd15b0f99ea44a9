/*
 * A worker machine: it extends MachineDto with a dynamic-worker flag and the set of worker pool
 * ids the worker belongs to. Every other value is forwarded to the base constructor.
 */
using Octopus.Server.ExecutionsV2.MessageContracts.ServiceBus.StartExecution.Endpoints;
using Octopus.Server.ExecutionsV2.MessageContracts.ServiceBus.TinyType;
using Octopus.Server.MessageContracts.Features.Machines;
using Octopus.Versioning.Semver;

namespace Octopus.Server.ExecutionsV2.MessageContracts.ServiceBus.StartExecution;

public class WorkerDto : MachineDto
{
    /// <summary>
    /// In this parameter list isDynamicWorker sits between machinePolicyId and slug, and the pool
    /// ids come before precheck, so the order differs from the base constructor. Forwarding is by
    /// position, so slug must follow machinePolicyId in the base call.
    /// </summary>
    public WorkerDto(
        MachineId machineId,
        string name,
        EndpointDto endpointDto,
        bool isInProcess,
        bool isDisabled,
        SemanticVersion version,
        ExecutionsMachineStatus? healthStatus,
        DateTimeOffset? healthLastChecked,
        ExecutionsMachinePolicyId machinePolicyId,
        bool isDynamicWorker,
        string slug,
        bool? isRunningInContainer,
        string operatingSystem,
        string architecture,
        HashSet<ExecutionsWorkerPoolId> executionsWorkerPoolIds,
        MachinePrecheckDto precheck)
        : base(
            machineId,
            name,
            endpointDto,
            isInProcess,
            isDisabled,
            version,
            healthStatus,
            healthLastChecked,
            machinePolicyId,
            slug,
            isRunningInContainer,
            operatingSystem,
            architecture,
            precheck)
    {
        IsDynamicWorker = isDynamicWorker;
        // The HashSet is stored as given, so duplicate pool ids collapse according to
        // ExecutionsWorkerPoolId's equality, and holders can still change the set's contents.
        ExecutionsWorkerPoolIds = executionsWorkerPoolIds;
    }

    public bool IsDynamicWorker { get; }
    public HashSet<ExecutionsWorkerPoolId> ExecutionsWorkerPoolIds { get; }
}
