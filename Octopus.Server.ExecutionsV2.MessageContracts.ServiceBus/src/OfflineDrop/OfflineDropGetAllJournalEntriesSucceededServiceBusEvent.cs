/*
 * An immutable event message that carries the journal entries read for one process,
 * retention-policy and step execution on one machine, together with the task log events gathered
 * along the way. It matches the failed event in every field, except that JournalEntries takes the
 * place of Error.
 */
using Octopus.ServiceBus.Abstractions;
using Octopus.Server.ExecutionsV2.MessageContracts.ServiceBus.TinyType;
using Octopus.Server.MessageContracts;
using Octopus.Server.MessageContracts.Features.Machines;

namespace Octopus.Server.ExecutionsV2.MessageContracts.ServiceBus.OfflineDrop;

[MessageContract]
public class OfflineDropGetAllJournalEntriesSucceededServiceBusEvent : IEvent, IEventWithTaskLogs, IHaveProcessExecutionId, IHaveStepExecutionId, IHaveRetentionPolicyExecutionId
{
    public OfflineDropGetAllJournalEntriesSucceededServiceBusEvent(
        ProcessExecutionId processExecutionId,
        RetentionPolicyExecutionId retentionPolicyExecutionId,
        StepExecutionId stepExecutionId,
        MachineId machineId,
        List<OfflineDropJournalEntryDto> journalEntries,
        List<LogEventDto> taskLogs)
    {
        ProcessExecutionId = processExecutionId;
        RetentionPolicyExecutionId = retentionPolicyExecutionId;
        StepExecutionId = stepExecutionId;
        MachineId = machineId;
        JournalEntries = journalEntries;
        TaskLogs = taskLogs;
    }

    public ProcessExecutionId ProcessExecutionId { get; }
    public RetentionPolicyExecutionId RetentionPolicyExecutionId { get; }
    public StepExecutionId StepExecutionId { get; }
    public MachineId MachineId { get; }
    /// <summary>
    /// The caller's list reference is stored as given, not copied, so later changes to that list
    /// show through here even though the property has no setter.
    /// </summary>
    public List<OfflineDropJournalEntryDto> JournalEntries { get; }

    [DataBusProperty]
    public List<LogEventDto> TaskLogs { get; set; }
}
