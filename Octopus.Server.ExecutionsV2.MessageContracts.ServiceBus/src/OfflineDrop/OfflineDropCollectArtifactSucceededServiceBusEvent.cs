/*
 * Reports that an artifact was collected for a step, carrying its attachment key and name together
 * with the task log entries gathered along the way.
 */
using Octopus.Server.ExecutionsV2.MessageContracts.ServiceBus.TinyType;
using Octopus.Server.MessageContracts.Diagnostics;
using Octopus.Server.MessageContracts.Features.ServerTasks;
using Octopus.ServiceBus.Abstractions;

namespace Octopus.Server.ExecutionsV2.MessageContracts.ServiceBus.OfflineDrop;

/// <summary>
/// The property: target puts DataBusProperty on the generated TaskLogs property rather than on the
/// constructor parameter; unlike the side effect, no MachineId is carried.
/// </summary>
public record OfflineDropCollectArtifactSucceededServiceBusEvent(
    ProcessExecutionId ProcessExecutionId,
    StepExecutionId StepExecutionId,
    ServerTaskId ServerTaskId,
    ContentAttachmentKey ContentAttachmentKey,
    string ArtifactName,
    CorrelationId CorrelationId,
    [property: DataBusProperty]List<LogEventDto> TaskLogs
)
    : IEventWithTaskLogs, IHaveProcessExecutionId, IHaveStepExecutionId;
