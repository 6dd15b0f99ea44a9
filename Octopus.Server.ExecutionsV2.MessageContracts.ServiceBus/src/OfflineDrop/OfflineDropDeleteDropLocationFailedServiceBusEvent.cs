/*
 * Reports that deleting an offline drop location on a machine failed, carrying the DroppedTo
 * string, a known error and the task logs, keyed to the process, retention policy and step
 * executions. The success event has the same members except Error.
 */
using Octopus.Common.MessageContracts.ServiceBus;
using Octopus.Server.ExecutionsV2.MessageContracts.ServiceBus.TinyType;
using Octopus.Server.MessageContracts;
using Octopus.Server.MessageContracts.Features.Machines;
using Octopus.ServiceBus.Abstractions;

namespace Octopus.Server.ExecutionsV2.MessageContracts.ServiceBus.OfflineDrop;

/// <summary>
/// Parameter order is process, retention policy, step, which differs from the delete side effect's
/// process, step, retention policy order, so positional callers must follow each type.
/// </summary>
[MessageContract]
public class OfflineDropDeleteDropLocationFailedServiceBusEvent(
    ProcessExecutionId processExecutionId,
    RetentionPolicyExecutionId retentionPolicyExecutionId,
    StepExecutionId stepExecutionId,
    MachineId machineId,
    string droppedTo,
    KnownExecutionErrorDto error,
    List<LogEventDto> taskLogs
) : IEventWithTaskLogs, IHaveProcessExecutionId, IHaveStepExecutionId, IHaveRetentionPolicyExecutionId
{
    public ProcessExecutionId ProcessExecutionId { get; } = processExecutionId;
    public RetentionPolicyExecutionId RetentionPolicyExecutionId { get; } = retentionPolicyExecutionId;
    public StepExecutionId StepExecutionId { get; } = stepExecutionId;
    public MachineId MachineId { get; } = machineId;
    public string DroppedTo { get; } = droppedTo;
    public KnownExecutionErrorDto Error { get; } = error;

    /// <summary>
    /// TaskLogs alone has a setter; every other property is get-only and fixed at construction.
    /// </summary>
    [DataBusProperty]
    public List<LogEventDto> TaskLogs { get; set; } = taskLogs;
}
