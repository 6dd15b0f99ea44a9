/*
 * Reports a known error for a process and step execution, together with that step's task log
 * events.
 */
using Octopus.Common.MessageContracts.ServiceBus;
using Octopus.Server.ExecutionsV2.MessageContracts.ServiceBus.TinyType;
using Octopus.Server.MessageContracts;
using Octopus.ServiceBus.Abstractions;

namespace Octopus.Server.ExecutionsV2.MessageContracts.ServiceBus.OfflineDrop;

public record OfflineDropCollectArtifactFailedServiceBusEvent(
    ProcessExecutionId ProcessExecutionId,
    StepExecutionId StepExecutionId,
    KnownExecutionErrorDto Error,
    [property: DataBusProperty]
    List<LogEventDto> TaskLogs)
    : IEventWithTaskLogs;
