/*
 * Reports that offline drop journal entries were removed, naming the process, step, retention
 * policy execution and machine and carrying the task logs. It matches the failed event except that
 * it has no error.
 */
using Octopus.Server.ExecutionsV2.MessageContracts.ServiceBus.TinyType;
using Octopus.Server.MessageContracts;
using Octopus.Server.MessageContracts.Diagnostics;
using Octopus.Server.MessageContracts.Features.Machines;
using Octopus.ServiceBus.Abstractions;

namespace Octopus.Server.ExecutionsV2.MessageContracts.ServiceBus.OfflineDrop;

[MessageContract]
public class OfflineDropRemoveJournalEntriesSucceededServiceBusEvent(
    ProcessExecutionId processExecutionId,
    RetentionPolicyExecutionId retentionPolicyExecutionId,
    StepExecutionId stepExecutionId,
    MachineId machineId,
    List<LogEventDto> taskLogs) : IEventWithTaskLogs, IHaveProcessExecutionId, IHaveStepExecutionId, IHaveRetentionPolicyExecutionId
{
    public ProcessExecutionId ProcessExecutionId { get; } = processExecutionId;
    public RetentionPolicyExecutionId RetentionPolicyExecutionId { get; } = retentionPolicyExecutionId;
    public StepExecutionId StepExecutionId { get; } = stepExecutionId;
    public MachineId MachineId { get; } = machineId;

    /// <summary>
    /// As in the failed event, TaskLogs alone has a setter and the DataBusProperty mark, while the
    /// id properties are read-only.
    /// </summary>
    [DataBusProperty]
    public List<LogEventDto> TaskLogs { get; set; } = taskLogs;
}
