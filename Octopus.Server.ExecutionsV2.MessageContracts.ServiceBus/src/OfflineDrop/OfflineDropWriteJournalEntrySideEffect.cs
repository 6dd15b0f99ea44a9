using Octopus.Server.ExecutionsV2.MessageContracts.ServiceBus.TinyType;
using Octopus.Server.MessageContracts.Diagnostics;
using Octopus.Server.MessageContracts.Features.Machines;
using Octopus.ServiceBus.Abstractions;
using NServiceBus;

namespace Octopus.Server.ExecutionsV2.MessageContracts.ServiceBus.OfflineDrop;

/// <summary>
/// <inheritdoc cref="OfflineDropWriteJournalEntrySideEffect" path="/remarks" />
/// </summary>
/// <remarks>
/// Requests that a journal entry be written to the offline drop for the given operation.
/// </remarks>
public record OfflineDropWriteJournalEntrySideEffect(
    OfflineDropOperationId OperationId,
    ProcessExecutionId? ProcessExecutionId,
    StepExecutionId? StepExecutionId,
    MachineExecutionId? MachineExecutionId,
    string PlannedActionId,
    MachineId DeploymentTargetId,
    OfflineDropJournalEntryDto OfflineDropJournalEntry,
    CorrelationId? TaskLogCorrelationId,
    string? ProjectExecutionsDirectory) : ISideEffect, ICommand, IHaveProcessExecutionId, IHaveStepExecutionId, ICanHaveMachineExecutionId;
