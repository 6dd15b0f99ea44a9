/*
 * Holds the inputs for one journal-reading side effect: the process, step and retention-policy
 * execution ids, the target machine, a directory path string and a correlation id. Unlike the two
 * event classes, it carries no task logs and has no MessageContract attribute, and all of its
 * properties are get-only.
 */
using Octopus.ServiceBus.Abstractions;
using Octopus.Server.ExecutionsV2.MessageContracts.ServiceBus.TinyType;
using Octopus.Server.MessageContracts;
using Octopus.Server.MessageContracts.Diagnostics;
using Octopus.Server.MessageContracts.Features.Machines;

namespace Octopus.Server.ExecutionsV2.MessageContracts.ServiceBus.OfflineDrop;

public class OfflineDropGetAllJournalEntriesSideEffect : ISideEffect, IHaveProcessExecutionId, IHaveStepExecutionId
{
    /// <summary>
    /// The parameters run process, step, then retention policy, whereas both event constructors
    /// take retention policy before step.
    /// </summary>
    public OfflineDropGetAllJournalEntriesSideEffect(ProcessExecutionId processExecutionId, StepExecutionId stepExecutionId, RetentionPolicyExecutionId retentionPolicyExecutionId,
        MachineId machineId, string projectExecutionsDirectory, CorrelationId correlationId)
    {
        ProcessExecutionId = processExecutionId;
        StepExecutionId = stepExecutionId;
        RetentionPolicyExecutionId = retentionPolicyExecutionId;
        MachineId = machineId;
        ProjectExecutionsDirectory = projectExecutionsDirectory;
        CorrelationId = correlationId;
    }

    public ProcessExecutionId ProcessExecutionId { get; }
    public StepExecutionId StepExecutionId { get; }
    public RetentionPolicyExecutionId RetentionPolicyExecutionId { get; }
    public MachineId MachineId { get; }
    public string ProjectExecutionsDirectory { get; }
    public CorrelationId CorrelationId { get; }
}
