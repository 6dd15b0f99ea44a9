using System.Collections.Generic;
using Octopus.Server.ExecutionsV2.MessageContracts.ServiceBus.TinyType;
using Octopus.ServiceBus.Abstractions;

namespace Octopus.Server.ExecutionsV2.MessageContracts.ServiceBus.OfflineDrop;

/// <summary>
/// <inheritdoc cref="OfflineDropWriteJournalEntrySucceededServiceBusEvent" path="/remarks" />
/// </summary>
/// <remarks>
/// The journal entry was successfully written to the offline drop for the given operation.
/// </remarks>
public record OfflineDropWriteJournalEntrySucceededServiceBusEvent(
    OfflineDropOperationId OperationId,
    ProcessExecutionId? ProcessExecutionId,
    StepExecutionId? StepExecutionId,
    MachineExecutionId? MachineExecutionId,
    [property: DataBusProperty]
    List<LogEventDto> TaskLogs) : IEventWithTaskLogs, IHaveProcessExecutionId, IHaveStepExecutionId, ICanHaveMachineExecutionId;
