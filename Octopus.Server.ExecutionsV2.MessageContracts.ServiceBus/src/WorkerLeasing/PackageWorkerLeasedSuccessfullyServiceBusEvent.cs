/*
 * Defines the NServiceBus event that reports a worker was leased for package work. It carries the
 * lease id, worker id and worker details, and the time of the lease. It also carries the same
 * correlation fields as LeasePackageWorkerSideEffect: pool, lease key, workers at lease cap,
 * action, target and the two dependency execution ids. Task log entries travel through
 * IEventWithTaskLogs, and that list goes on the NServiceBus data bus rather than inline. Most
 * properties are fixed at construction, but a few have public setters.
 */
using System.Collections.Generic;
using NodaTime;
using NServiceBus;
using Octopus.Server.ExecutionsV2.MessageContracts.ServiceBus.StartExecution;
using Octopus.Server.ExecutionsV2.MessageContracts.ServiceBus.TinyType;
using Octopus.Server.MessageContracts;
using Octopus.Server.MessageContracts.Features.Machines;
using Octopus.Server.MessageContracts.Features.WorkerPools;
using Octopus.ServiceBus.Abstractions;

namespace Octopus.Server.ExecutionsV2.MessageContracts.ServiceBus.WorkerLeasing
{
    [MessageContract]
    public class PackageWorkerLeasedSuccessfullyServiceBusEvent : IEvent, IEventWithTaskLogs, IHaveProcessExecutionId, IHaveStepExecutionId
    {
        public PackageWorkerLeasedSuccessfullyServiceBusEvent(ProcessExecutionId processExecutionId,
                                                              string workerTaskLeaseId,
                                                              string workerId,
                                                              StepExecutionId stepExecutionId,
                                                              Instant leasedAt,
                                                              WorkerDto workerDto,
                                                              WorkerPoolId workerPoolId,
                                                              string[] workerIdsAtLeaseCap,
                                                              LeaseKey leaseKey,
                                                              string actionId,
                                                              MachineId deploymentTargetOnBehalfOf,
                                                              List<LogEventDto> taskLogs,
                                                              ExecutionsDependencyActionExecutionId executionsDependencyActionExecutionId,
                                                              ExecutionsMachineRequiringPackageExecutionId executionsMachineRequiringPackageExecutionId)
        {
            ProcessExecutionId = processExecutionId;
            WorkerTaskLeaseId = workerTaskLeaseId;
            WorkerId = workerId;
            StepExecutionId = stepExecutionId;
            LeasedAt = leasedAt;
            WorkerDto = workerDto;
            WorkerPoolId = workerPoolId;
            WorkerIdsAtLeaseCap = workerIdsAtLeaseCap;
            LeaseKey = leaseKey;
            ActionId = actionId;
            DeploymentTargetOnBehalfOf = deploymentTargetOnBehalfOf;
            
            // A null log list becomes an empty list, so TaskLogs is not null right after
            // construction. Every other argument is stored as given.
            TaskLogs = taskLogs ?? new List<LogEventDto>();
            ExecutionsDependencyActionExecutionId = executionsDependencyActionExecutionId;
            ExecutionsMachineRequiringPackageExecutionId = executionsMachineRequiringPackageExecutionId;
        }

        public ProcessExecutionId ProcessExecutionId { get; }

        public string WorkerTaskLeaseId { get; }

        public string WorkerId { get; }

        public StepExecutionId StepExecutionId { get; }

        public Instant LeasedAt { get; }

        public WorkerDto WorkerDto { get; }

        public WorkerPoolId WorkerPoolId { get; }

        public string[] WorkerIdsAtLeaseCap { get; }
        /// <summary>
        /// Unlike most properties here, LeaseKey has a public setter. So do TaskLogs and the two
        /// dependency execution ids, so all of these can change after the event is built.
        /// </summary>
        public LeaseKey LeaseKey { get; set; }

        public string ActionId { get; }

        public MachineId DeploymentTargetOnBehalfOf { get; }

        /// <summary>
        /// DataBusProperty makes NServiceBus send the log list through the configured data bus
        /// instead of in the message body, which keeps large log batches out of the message itself.
        /// </summary>
        [DataBusProperty]
        public List<LogEventDto> TaskLogs { get; set; }
       
        public ExecutionsDependencyActionExecutionId ExecutionsDependencyActionExecutionId { get; set; }
        
        public ExecutionsMachineRequiringPackageExecutionId ExecutionsMachineRequiringPackageExecutionId { get; set; }
    }
}
