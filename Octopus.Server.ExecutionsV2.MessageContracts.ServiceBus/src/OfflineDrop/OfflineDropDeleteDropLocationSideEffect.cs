/*
 * Describes a side effect that requests deletion of an offline drop location on one machine, tied
 * to process, step and retention policy executions and carrying a correlation id. It carries no
 * task logs, unlike the success and failure events.
 */
using Octopus.Server.ExecutionsV2.MessageContracts.ServiceBus.TinyType;
using Octopus.Server.MessageContracts.Diagnostics;
using Octopus.Server.MessageContracts.Features.Machines;
using Octopus.ServiceBus.Abstractions;

namespace Octopus.Server.ExecutionsV2.MessageContracts.ServiceBus.OfflineDrop;

/// <summary>
/// Being a class rather than a record, instances with equal values are not equal by default; all
/// six properties are get-only.
/// </summary>
public class OfflineDropDeleteDropLocationSideEffect(
    ProcessExecutionId processExecutionId,
    StepExecutionId stepExecutionId,
    RetentionPolicyExecutionId retentionPolicyExecutionId,
    MachineId machineId,
    string droppedTo,
    CorrelationId correlationId
)
    : ISideEffect, IHaveProcessExecutionId, IHaveStepExecutionId
{
    public ProcessExecutionId ProcessExecutionId { get; } = processExecutionId;
    public StepExecutionId StepExecutionId { get; } = stepExecutionId;
    public RetentionPolicyExecutionId RetentionPolicyExecutionId { get; } = retentionPolicyExecutionId;
    public MachineId MachineId { get; } = machineId;
    public string DroppedTo { get; } = droppedTo;
    public CorrelationId CorrelationId { get; } = correlationId;
}
