/*
 * An immutable event message that ties a known execution error and the gathered task log events to
 * one process, retention-policy and step execution on one machine. It matches the succeeded event
 * field for field, except that Error stands where that event holds journal entries.
 */
using Octopus.ServiceBus.Abstractions;
using Octopus.Server.ExecutionsV2.MessageContracts.ServiceBus.TinyType;
using Octopus.Server.MessageContracts;
using Octopus.Server.MessageContracts.Features.Machines;

namespace Octopus.Server.ExecutionsV2.MessageContracts.ServiceBus.OfflineDrop;

[MessageContract]
public class OfflineDropGetAllJournalEntriesFailedServiceBusEvent : IEvent, IEventWithTaskLogs, IHaveProcessExecutionId, IHaveStepExecutionId, IHaveRetentionPolicyExecutionId
{
    public OfflineDropGetAllJournalEntriesFailedServiceBusEvent(
        ProcessExecutionId processExecutionId,
        RetentionPolicyExecutionId retentionPolicyExecutionId,
        StepExecutionId stepExecutionId,
        MachineId machineId,
        Common.MessageContracts.ServiceBus.KnownExecutionErrorDto error,
        List<LogEventDto> taskLogs)
    {
        ProcessExecutionId = processExecutionId;
        RetentionPolicyExecutionId = retentionPolicyExecutionId;
        StepExecutionId = stepExecutionId;
        MachineId = machineId;
        Error = error;
        TaskLogs = taskLogs;
    }

    public ProcessExecutionId ProcessExecutionId { get; }
    public RetentionPolicyExecutionId RetentionPolicyExecutionId { get; }
    public StepExecutionId StepExecutionId { get; }
    public MachineId MachineId { get; }
    public Common.MessageContracts.ServiceBus.KnownExecutionErrorDto Error { get; }

    /// <summary>
    /// TaskLogs is the only property here with a setter and the only one with this attribute, so it
    /// can be reassigned after construction while every other value stays fixed.
    /// </summary>
    [DataBusProperty]
    public List<LogEventDto> TaskLogs { get; set; }
}
