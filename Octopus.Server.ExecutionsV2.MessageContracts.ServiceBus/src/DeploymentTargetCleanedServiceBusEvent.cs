/*
 * NServiceBus event published when cleaning a deployment target completes without error,
 * identifying the process, retention policy and step executions and carrying the task logs written
 * during the work.
 */
using System.Collections.Generic;
using NServiceBus;
using Octopus.ServiceBus.Abstractions;
using Octopus.Server.ExecutionsV2.MessageContracts.ServiceBus.TinyType;
using Octopus.Server.MessageContracts;

namespace Octopus.Server.ExecutionsV2.MessageContracts.ServiceBus
{
    [MessageContract]
    public class DeploymentTargetCleanedServiceBusEvent : IEvent, IEventWithTaskLogs, IHaveProcessExecutionId, IHaveStepExecutionId, IHaveRetentionPolicyExecutionId
    {
        public DeploymentTargetCleanedServiceBusEvent(
            ProcessExecutionId processExecutionId,
            RetentionPolicyExecutionId retentionPolicyExecutionId,
            StepExecutionId stepExecutionId,
            List<LogEventDto> taskLogs)
        {
            ProcessExecutionId = processExecutionId;
            RetentionPolicyExecutionId = retentionPolicyExecutionId;
            StepExecutionId = stepExecutionId;
            TaskLogs = taskLogs;
        }

        public ProcessExecutionId ProcessExecutionId { get; }

        public RetentionPolicyExecutionId RetentionPolicyExecutionId { get; }

        public StepExecutionId StepExecutionId { get; }

        /// <summary>
        /// Marked for the NServiceBus data bus, so the log list travels outside the message body;
        /// it is also the only property with a setter.
        /// </summary>
        [DataBusProperty]
        public List<LogEventDto> TaskLogs { get; set; }
    }
}
