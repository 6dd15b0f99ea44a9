/*
 * An immutable event record that names the failed operation by its own id and a machine execution
 * id, instead of a machine id and retention-policy id.
 */
using Octopus.ServiceBus.Abstractions;
using Octopus.Server.ExecutionsV2.MessageContracts.ServiceBus.TinyType;

namespace Octopus.Server.ExecutionsV2.MessageContracts.ServiceBus.OfflineDrop;

public record OfflineDropOperationFailedServiceBusEvent(
    OfflineDropOperationId OperationId,
    ProcessExecutionId ProcessExecutionId,
    StepExecutionId StepExecutionId,
    MachineExecutionId MachineExecutionId,
    Common.MessageContracts.ServiceBus.KnownExecutionErrorDto Error,
    [property: DataBusProperty]
    List<LogEventDto> TaskLogs)
    : IEvent, IEventWithTaskLogs, IHaveProcessExecutionId, IHaveStepExecutionId, ICanHaveMachineExecutionId;
