/*
 * Defines the NServiceBus event that reports a worker was released after a step. It is identified
 * by process, machine, worker-releasing, step and action execution ids, and it carries the release
 * time, action id, target and task log entries. It holds no worker id or lease id. The
 * WorkerReleasingExecutionId is the id type it shares with ReleaseWorkerForStepSideEffect.
 */
using System.Collections.Generic;
using NodaTime;
using NServiceBus;
using Octopus.Server.ExecutionsV2.MessageContracts.ServiceBus.TinyType;
using Octopus.Server.MessageContracts;
using Octopus.Server.MessageContracts.Features.Machines;
using Octopus.ServiceBus.Abstractions;

namespace Octopus.Server.ExecutionsV2.MessageContracts.ServiceBus.WorkerLeasing
{
    [MessageContract]
    public class WorkerReleasedForStepSuccessfullyServiceBusEvent : IEvent, IEventWithTaskLogs, IHaveProcessExecutionId, IHaveStepExecutionId, ICanHaveMachineExecutionId
    {
        public WorkerReleasedForStepSuccessfullyServiceBusEvent(ProcessExecutionId processExecutionId,
                                                                MachineExecutionId machineExecutionId,
                                                                WorkerReleasingExecutionId workerReleasingExecutionId,
                                                                Instant releasedAt,
                                                                StepExecutionId stepExecutionId,
                                                                ActionExecutionId actionExecutionId,
                                                                string actionId,
                                                                MachineId deploymentTargetOnBehalfOf,
                                                                List<LogEventDto> taskLogs)
        {
            ProcessExecutionId = processExecutionId;
            MachineExecutionId = machineExecutionId;
            WorkerReleasingExecutionId = workerReleasingExecutionId;
            ReleasedAt = releasedAt;
            StepExecutionId = stepExecutionId;
            ActionExecutionId = actionExecutionId;
            ActionId = actionId;
            DeploymentTargetOnBehalfOf = deploymentTargetOnBehalfOf;
            
            // A null log list becomes an empty one, so TaskLogs is not null after construction.
            // The package release events, by contrast, store the list as given.
            TaskLogs = taskLogs ?? new List<LogEventDto>();
        }

        public ProcessExecutionId ProcessExecutionId { get; }

        public MachineExecutionId MachineExecutionId { get; }
        public WorkerReleasingExecutionId WorkerReleasingExecutionId { get; }

        public Instant ReleasedAt { get; }

        public StepExecutionId StepExecutionId { get; }

        public ActionExecutionId ActionExecutionId { get; }

        public string ActionId { get; }

        public MachineId DeploymentTargetOnBehalfOf { get; }

        /// <summary>
        /// Sent on the NServiceBus data bus instead of inline, and the only settable property on
        /// this event.
        /// </summary>
        [DataBusProperty]
        public List<LogEventDto> TaskLogs { get; set; }
    }
}
