/*
 * Reports that an offline drop operation succeeded, naming it by operation, process, step and
 * machine execution ids and carrying the task log entries it produced.
 */
using Octopus.ServiceBus.Abstractions;

namespace Octopus.Server.ExecutionsV2.MessageContracts.ServiceBus.OfflineDrop;

public record OfflineDropOperationSucceededServiceBusEvent(
    TinyType.OfflineDropOperationId OperationId,
    TinyType.ProcessExecutionId ProcessExecutionId,
    TinyType.StepExecutionId StepExecutionId,
    TinyType.MachineExecutionId MachineExecutionId,
    [property: DataBusProperty]
    List<LogEventDto> TaskLogs) : IEventWithTaskLogs, IHaveProcessExecutionId, IHaveStepExecutionId, ICanHaveMachineExecutionId;
