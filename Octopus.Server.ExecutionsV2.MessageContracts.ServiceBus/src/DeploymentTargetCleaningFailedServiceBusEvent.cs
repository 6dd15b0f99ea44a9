/*
 * Failure counterpart of DeploymentTargetCleanedServiceBusEvent: the same three execution ids and
 * task logs, plus a KnownExecutionErrorDto describing the cause.
 */
using System.Collections.Generic;
using NServiceBus;
using Octopus.ServiceBus.Abstractions;
using Octopus.Server.ExecutionsV2.MessageContracts.ServiceBus.TinyType;
using Octopus.Server.MessageContracts;
using Octopus.Common.MessageContracts.ServiceBus;

namespace Octopus.Server.ExecutionsV2.MessageContracts.ServiceBus
{
    [MessageContract]
    public class DeploymentTargetCleaningFailedServiceBusEvent : IEvent, IEventWithTaskLogs, IHaveProcessExecutionId, IHaveStepExecutionId, IHaveRetentionPolicyExecutionId
    {
        public DeploymentTargetCleaningFailedServiceBusEvent(
            ProcessExecutionId processExecutionId,
            RetentionPolicyExecutionId retentionPolicyExecutionId,
            StepExecutionId stepExecutionId,
            KnownExecutionErrorDto error,
            List<LogEventDto> taskLogs)
        {
            ProcessExecutionId = processExecutionId;
            RetentionPolicyExecutionId = retentionPolicyExecutionId;
            StepExecutionId = stepExecutionId;
            // Stored as given with no null check, so a receiver cannot rely on the constructor to
            // guarantee an error is present.
            Error = error;
            TaskLogs = taskLogs;
        }

        public ProcessExecutionId ProcessExecutionId { get; }

        public RetentionPolicyExecutionId RetentionPolicyExecutionId { get; }

        public StepExecutionId StepExecutionId { get; }

        public KnownExecutionErrorDto Error { get; }

        /// <summary>
        /// Sent through the NServiceBus data bus rather than inline, which keeps a long log list
        /// out of the message body.
        /// </summary>
        [DataBusProperty]
        public List<LogEventDto> TaskLogs { get; set; }
    }
}
