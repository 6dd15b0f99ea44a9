using System.Collections.Generic;
using NServiceBus;
using NodaTime;
using Octopus.ServiceBus.Abstractions;
using Octopus.Server.ExecutionsV2.MessageContracts.ServiceBus.StartExecution;
using Octopus.Server.ExecutionsV2.MessageContracts.ServiceBus.TinyType;
using Octopus.Server.MessageContracts.Features.Machines;
using Octopus.Server.MessageContracts.Features.WorkerPools;

namespace Octopus.Server.ExecutionsV2.MessageContracts.ServiceBus.WorkerLeasing
{
    /// <summary>
    /// Published when a worker has been leased for a step action, carrying the worker details, the
    /// lease ids and the logs gathered while leasing.
    /// </summary>
    public class WorkerLeasedSuccessfullyServiceBusEvent : IEvent, IEventWithTaskLogs, IHaveProcessExecutionId, IHaveStepExecutionId
    {
        public WorkerLeasedSuccessfullyServiceBusEvent(
            ProcessExecutionId processExecutionId,
            string workerTaskLeaseId,
            string workerId,
            StepExecutionId stepExecutionId,
            Instant leasedAt,
            WorkerDto workerDto,
            WorkerPoolId workerPoolId,
            string[] workerIdsAtLeaseCap,
            LeaseKey leaseKey,
            string actionId,
            MachineId? deploymentTargetOnBehalfOf,
            List<LogEventDto> taskLogs)
        {
            ProcessExecutionId = processExecutionId;
            WorkerTaskLeaseId = workerTaskLeaseId;
            WorkerId = workerId;
            StepExecutionId = stepExecutionId;
            LeasedAt = leasedAt;
            // WorkerDto holds the worker details that the start-script contracts also carry, so
            // scripts can be routed to the leased worker.
            WorkerDto = workerDto;
            WorkerPoolId = workerPoolId;
            WorkerIdsAtLeaseCap = workerIdsAtLeaseCap;
            LeaseKey = leaseKey;
            ActionId = actionId;
            DeploymentTargetOnBehalfOf = deploymentTargetOnBehalfOf;
            // A null log list becomes an empty one, so consumers never see a null TaskLogs.
            TaskLogs = taskLogs ?? new List<LogEventDto>();
        }

        /// <summary>
        /// This ProcessExecutionId may not have the correct ProcessExecutionResourceId due to the ProcessExecutionResourceId
        /// being ignored by the serializer
        /// </summary>
        public ProcessExecutionId ProcessExecutionId { get; }

        public string WorkerTaskLeaseId { get; }
        public string WorkerId { get; }
        public StepExecutionId StepExecutionId { get; }
        public Instant LeasedAt { get; }
        public WorkerDto WorkerDto { get; }

        /// <summary>
        /// This is not needed for anything right now but in the future it might be required to know if we need to release a worker that was leased from a pool or a machine
        /// </summary>
        public WorkerPoolId WorkerPoolId { get; }

        /// <summary>
        /// Copied from the lease request unchanged.
        /// </summary>
        public string[] WorkerIdsAtLeaseCap { get; }
        /// <summary>
        /// Settable so the key can be reassigned after construction, unlike most fields here.
        /// </summary>
        public LeaseKey LeaseKey { get; set; }
        public string ActionId { get; }
        public MachineId? DeploymentTargetOnBehalfOf { get; }
        /// <summary>
        /// Sent through the data bus because log lists can be large.
        /// </summary>
        [DataBusProperty] public List<LogEventDto> TaskLogs { get; set; }
    }
}
