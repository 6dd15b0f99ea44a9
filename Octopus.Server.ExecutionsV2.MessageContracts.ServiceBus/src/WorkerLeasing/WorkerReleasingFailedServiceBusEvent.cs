/*
 * Event reporting that releasing a worker failed for a step of a process execution, carrying the
 * failure time, an error message, the action id and the optional deployment target involved. It
 * has no task log list and does not implement IEventWithTaskLogs, unlike the success events.
 */
using NServiceBus;
using NodaTime;
using Octopus.Server.ExecutionsV2.MessageContracts.ServiceBus.TinyType;
using Octopus.Server.MessageContracts.Features.Machines;

namespace Octopus.Server.ExecutionsV2.MessageContracts.ServiceBus.WorkerLeasing
{
    public class WorkerReleasingFailedServiceBusEvent : IEvent, IHaveProcessExecutionId, IHaveStepExecutionId
    {
        /// <summary>
        /// Each argument is stored as given with no null checks, so ErrorMessage and ActionId hold
        /// whatever the caller passes, including null.
        /// </summary>
        public WorkerReleasingFailedServiceBusEvent(
            ProcessExecutionId processExecutionId,
            StepExecutionId stepExecutionId,
            Instant failedAt,
            string errorMessage,
            string actionId,
            MachineId? deploymentTargetOnBehalfOf)
        {
            ProcessExecutionId = processExecutionId;
            StepExecutionId = stepExecutionId;
            FailedAt = failedAt;
            ErrorMessage = errorMessage;
            ActionId = actionId;
            DeploymentTargetOnBehalfOf = deploymentTargetOnBehalfOf;
        }

        /// <summary>
        /// This ProcessExecutionId may not have the correct ProcessExecutionResourceId due to the ProcessExecutionResourceId
        /// being ignored by the serializer
        /// </summary>
        public ProcessExecutionId ProcessExecutionId { get; }

        public StepExecutionId StepExecutionId { get; }
        /// <summary>
        /// FailedAt is a NodaTime Instant, a point in time with no time zone attached.
        /// </summary>
        public Instant FailedAt { get; }
        public string ErrorMessage { get; }
        public string ActionId { get; }
        public MachineId? DeploymentTargetOnBehalfOf { get; }
    }
}
