/*
 * Reports that an offline drop location on a machine was deleted, carrying the DroppedTo string
 * and the task logs, keyed to the process, retention policy and step executions.
 */
using Octopus.Server.ExecutionsV2.MessageContracts.ServiceBus.TinyType;
using Octopus.Server.MessageContracts;
using Octopus.Server.MessageContracts.Features.Machines;
using Octopus.ServiceBus.Abstractions;

namespace Octopus.Server.ExecutionsV2.MessageContracts.ServiceBus.OfflineDrop;

/// <summary>
/// Parameters follow the failure event's order without the error, so both outcomes can be built
/// from the same values in the same sequence.
/// </summary>
[MessageContract]
public class OfflineDropDeleteDropLocationSucceededServiceBusEvent(
    ProcessExecutionId processExecutionId,
    RetentionPolicyExecutionId retentionPolicyExecutionId,
    StepExecutionId stepExecutionId,
    MachineId machineId,
    string droppedTo,
    List<LogEventDto> taskLogs
)
    : IEventWithTaskLogs, IHaveProcessExecutionId, IHaveStepExecutionId, IHaveRetentionPolicyExecutionId
{
    public ProcessExecutionId ProcessExecutionId { get; } = processExecutionId;
    public RetentionPolicyExecutionId RetentionPolicyExecutionId { get; } = retentionPolicyExecutionId;
    public StepExecutionId StepExecutionId { get; } = stepExecutionId;
    public MachineId MachineId { get; } = machineId;
    public string DroppedTo { get; } = droppedTo;

    /// <summary>
    /// TaskLogs keeps a public setter, so it is the one member that can change after construction.
    /// </summary>
    [DataBusProperty]
    public List<LogEventDto> TaskLogs { get; set; } = taskLogs;
}
