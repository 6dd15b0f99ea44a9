/*
 * NServiceBus event record that carries an offline drop operation's execution IDs, a known error
 * and its task logs, with the log list sent through the NServiceBus data bus instead of inline.
 */
using NServiceBus;
using Octopus.Common.MessageContracts.ServiceBus;
using Octopus.Server.ExecutionsV2.MessageContracts.ServiceBus.TinyType;
using Octopus.ServiceBus.Abstractions;

namespace Octopus.Server.ExecutionsV2.MessageContracts.ServiceBus.OfflineDrop;

/// <summary>
/// The property: target puts DataBusProperty on the generated TaskLogs property, not the
/// constructor parameter.
/// </summary>
public record OfflineDropWriteJournalEntryFailedServiceBusEvent(
    OfflineDropOperationId OperationId,
    ProcessExecutionId ProcessExecutionId,
    StepExecutionId StepExecutionId,
    MachineExecutionId MachineExecutionId,
    KnownExecutionErrorDto Error,
    [property: DataBusProperty] List<LogEventDto> TaskLogs) : IEvent, IEventWithTaskLogs, IHaveProcessExecutionId, IHaveStepExecutionId, ICanHaveMachineExecutionId;
