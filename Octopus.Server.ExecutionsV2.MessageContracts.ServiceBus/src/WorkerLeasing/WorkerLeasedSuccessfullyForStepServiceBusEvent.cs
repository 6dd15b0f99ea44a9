/*
 * Defines the NServiceBus event that reports a worker was leased for a step. It carries the worker
 * id and details, the lease id and name, the time of leasing and the pool. It also carries the
 * machine, worker-leasing, step and action execution ids, along with the action id and target. Its
 * WorkerLeasingExecutionId has the same type as the one on LeaseWorkerForStepSideEffect. Task log
 * entries travel through IEventWithTaskLogs on the data bus, and apart from TaskLogs every
 * property is read-only after construction.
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
    public class WorkerLeasedSuccessfullyForStepServiceBusEvent : IEvent, IEventWithTaskLogs, IHaveProcessExecutionId, IHaveStepExecutionId, ICanHaveMachineExecutionId
    {
        public WorkerLeasedSuccessfullyForStepServiceBusEvent(ProcessExecutionId processExecutionId,
                                                             MachineExecutionId machineExecutionId,
                                                             WorkerLeasingExecutionId workerLeasingExecutionId,
                                                             string workerId,
                                                             Instant leasedAt,
                                                             string workerTaskLeaseId,
                                                             string workerTaskLeaseName,
                                                             WorkerPoolId workerPoolId,
                                                             WorkerDto workerDto,
                                                             StepExecutionId stepExecutionId,
                                                             ActionExecutionId actionExecutionId,
                                                             string actionId,
                                                             MachineId deploymentTargetOnBehalfOf,
                                                             List<LogEventDto> taskLogs)
        {
            ProcessExecutionId = processExecutionId;
            MachineExecutionId = machineExecutionId;
            WorkerLeasingExecutionId = workerLeasingExecutionId;
            WorkerId = workerId;
            LeasedAt = leasedAt;
            WorkerTaskLeaseId = workerTaskLeaseId;
            WorkerTaskLeaseName = workerTaskLeaseName;
            WorkerPoolId = workerPoolId;
            WorkerDto = workerDto;
            StepExecutionId = stepExecutionId;
            ActionExecutionId = actionExecutionId;
            ActionId = actionId;
            DeploymentTargetOnBehalfOf = deploymentTargetOnBehalfOf;
            
            // A null log list is replaced with an empty one, so TaskLogs is not null after
            // construction. Every other argument is stored as given.
            TaskLogs = taskLogs ?? new List<LogEventDto>();
        }

        public ProcessExecutionId ProcessExecutionId { get; }

        public MachineExecutionId MachineExecutionId { get; }
        public WorkerLeasingExecutionId WorkerLeasingExecutionId { get; }

        public string WorkerId { get; }

        public Instant LeasedAt { get; }

        public string WorkerTaskLeaseId { get; }

        /// <summary>
        /// WorkerTaskLeaseName appears only on the per-step types. The package lease event has no
        /// lease name.
        /// </summary>
        public string WorkerTaskLeaseName { get; }

        public WorkerPoolId WorkerPoolId { get; }

        public WorkerDto WorkerDto { get; }

        public StepExecutionId StepExecutionId { get; }

        public ActionExecutionId ActionExecutionId { get; }

        public string ActionId { get; }

        public MachineId DeploymentTargetOnBehalfOf { get; }

        /// <summary>
        /// Sent through the NServiceBus data bus rather than in the message body, and left settable
        /// so it can be replaced after construction.
        /// </summary>
        [DataBusProperty]
        public List<LogEventDto> TaskLogs { get; set; }
    }
}
