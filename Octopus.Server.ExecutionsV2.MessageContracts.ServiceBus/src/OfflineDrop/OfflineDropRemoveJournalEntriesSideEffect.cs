/*
 * Command asking for offline drop journal entries to be removed. It names the deployment ids to
 * delete, the project executions directory and a correlation id, plus the process, step and
 * retention policy execution and the machine they belong to; every value is fixed at construction.
 */
using NServiceBus;
using Octopus.Server.ExecutionsV2.MessageContracts.ServiceBus.TinyType;
using Octopus.Server.MessageContracts.Diagnostics;
using Octopus.Server.MessageContracts.Features.Machines;
using Octopus.ServiceBus.Abstractions;

namespace Octopus.Server.ExecutionsV2.MessageContracts.ServiceBus.OfflineDrop;

/// <summary>
/// The positional order puts the step id before the retention policy id, unlike the two journal
/// events.
/// </summary>
public class OfflineDropRemoveJournalEntriesSideEffect(
    ProcessExecutionId processExecutionId,
    StepExecutionId stepExecutionId,
    RetentionPolicyExecutionId retentionPolicyExecutionId,
    MachineId machineId,
    List<string> deploymentIdsToDelete,
    string projectExecutionsDirectory,
    CorrelationId correlationId) : ISideEffect, ICommand, IHaveProcessExecutionId, IHaveStepExecutionId
{
    public ProcessExecutionId ProcessExecutionId { get; } = processExecutionId;
    public StepExecutionId StepExecutionId { get; } = stepExecutionId;
    public RetentionPolicyExecutionId RetentionPolicyExecutionId { get; } = retentionPolicyExecutionId;
    public MachineId MachineId { get; } = machineId;
    public List<string> DeploymentIdsToDelete { get; } = deploymentIdsToDelete;
    public string ProjectExecutionsDirectory { get; } = projectExecutionsDirectory;
    public CorrelationId CorrelationId { get; } = correlationId;
}
