/*
 * Reports that removing offline drop journal entries failed. It ties the failure to a process,
 * step and retention policy execution and a machine, with a known error and the gathered task
 * logs.
 */
using Octopus.Common.MessageContracts.ServiceBus;
using Octopus.Server.ExecutionsV2.MessageContracts.ServiceBus.TinyType;
using Octopus.Server.MessageContracts;
using Octopus.Server.MessageContracts.Features.Machines;
using Octopus.ServiceBus.Abstractions;

namespace Octopus.Server.ExecutionsV2.MessageContracts.ServiceBus.OfflineDrop;

[MessageContract]
public class OfflineDropRemoveJournalEntriesFailedServiceBusEvent(
    ProcessExecutionId processExecutionId,
    RetentionPolicyExecutionId retentionPolicyExecutionId,
    StepExecutionId stepExecutionId,
    MachineId machineId,
    KnownExecutionErrorDto error,
    List<LogEventDto> taskLogs) : IEventWithTaskLogs, IHaveProcessExecutionId, IHaveStepExecutionId, IHaveRetentionPolicyExecutionId
{
    public ProcessExecutionId ProcessExecutionId { get; } = processExecutionId;
    public RetentionPolicyExecutionId RetentionPolicyExecutionId { get; } = retentionPolicyExecutionId;
    public StepExecutionId StepExecutionId { get; } = stepExecutionId;
    public MachineId MachineId { get; } = machineId;
    public KnownExecutionErrorDto Error { get; } = error;

    /// <summary>
    /// TaskLogs is the only property with a setter, so it can be replaced after construction, and
    /// it alone carries DataBusProperty.
    /// </summary>
    [DataBusProperty]
    public List<LogEventDto> TaskLogs { get; set; } = taskLogs;
}
