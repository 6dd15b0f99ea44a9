/*
 * Describes a side effect that asks for one named artifact to be collected from a staging
 * directory on a machine. It carries the content attachment key, plus the ids that tie it to its
 * process execution, step execution and server task.
 */
using Octopus.Server.ExecutionsV2.MessageContracts.ServiceBus.TinyType;
using Octopus.Server.MessageContracts.Diagnostics;
using Octopus.Server.MessageContracts.Features.Machines;
using Octopus.Server.MessageContracts.Features.ServerTasks;
using Octopus.ServiceBus.Abstractions;

namespace Octopus.Server.ExecutionsV2.MessageContracts.ServiceBus.OfflineDrop;

/// <summary>
/// As a positional record it compares by value across all eight members, and each parameter becomes
/// an init-only property.
/// </summary>
public record OfflineDropCollectArtifactSideEffect(
    ProcessExecutionId ProcessExecutionId,
    StepExecutionId StepExecutionId,
    MachineId MachineId,
    ServerTaskId ServerTaskId,
    ContentAttachmentKey ContentAttachmentKey,
    string StagingDirectory,
    string ArtifactName,
    CorrelationId CorrelationId
)
    : ISideEffect, IHaveProcessExecutionId, IHaveStepExecutionId;
