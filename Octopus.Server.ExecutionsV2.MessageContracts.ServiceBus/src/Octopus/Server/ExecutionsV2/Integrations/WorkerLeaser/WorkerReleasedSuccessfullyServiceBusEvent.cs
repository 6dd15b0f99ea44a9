/*
 * Event raised after a worker is released for a step of a process execution. It holds the step and
 * action ids, the optional deployment target the worker acted on behalf of, the release time and
 * the task log entries. The constructor stores each value as passed, except the task log list,
 * which it never leaves null.
 */
using System.Collections.Generic;
using NServiceBus;
using NodaTime;
using Octopus.ServiceBus.Abstractions;
using Octopus.Server.ExecutionsV2.MessageContracts.ServiceBus;
using Octopus.Server.ExecutionsV2.MessageContracts.ServiceBus.TinyType;
using Octopus.Server.MessageContracts.Features.Machines;

namespace Octopus.Server.ExecutionsV2.Integrations.WorkerLeaser
{
    public class WorkerReleasedSuccessfullyServiceBusEvent : IEvent, IEventWithTaskLogs, IHaveProcessExecutionId, IHaveStepExecutionId
    {
        /// <summary>
        /// This ProcessExecutionId may not have the correct ProcessExecutionResourceId due to the ProcessExecutionResourceId
        /// being ignored by the serializer
        /// </summary>
        public ProcessExecutionId ProcessExecutionId { get; }
        public Instant ReleasedAt { get; }
        /// <summary>
        /// StepExecutionId is the only settable identifier here, so it can be reassigned after
        /// construction.
        /// </summary>
        public StepExecutionId StepExecutionId { get; set; }
        public string ActionId { get; }
        public MachineId? DeploymentTargetOnBehalfOf { get; }
        /// <summary>
        /// NServiceBus DataBusProperty sends this list through the data bus instead of inline in
        /// the message body.
        /// </summary>
        [DataBusProperty] public List<LogEventDto> TaskLogs { get; set; }

        public WorkerReleasedSuccessfullyServiceBusEvent(
            ProcessExecutionId processExecutionId,
            Instant releasedAt,
            StepExecutionId stepExecutionId,
            string actionId,
            MachineId? deploymentTargetOnBehalfOf,
            List<LogEventDto> taskLogs)
        {
            StepExecutionId = stepExecutionId;
            ActionId = actionId;
            DeploymentTargetOnBehalfOf = deploymentTargetOnBehalfOf;
            ProcessExecutionId = processExecutionId;
            ReleasedAt = releasedAt;
            // A null list becomes an empty one, so TaskLogs is never null after construction.
            TaskLogs = taskLogs ?? new List<LogEventDto>();
        }
    }
}
