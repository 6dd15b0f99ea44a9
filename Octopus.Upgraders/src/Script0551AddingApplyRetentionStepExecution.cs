/*
 * Creates the tables for parallel machine retention execution and links them into the existing
 * step and known error tables, all in one SQL batch. The chain runs from a parallel retention
 * record, through planned executions and parallel slots, to machine retention executions. Each
 * machine retention execution may reference a transient error detection record, which wraps a
 * guidance record pointing at a retention policy execution. Tables are created so that each
 * foreign key only refers to a table that already exists. Indexes follow on each foreign key
 * column, and the two foreign keys on the pre-existing tables come last.
 */
using DbUp.Engine.Output;
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;

namespace Octopus.Upgraders.UpgradeScripts;

/// <summary>
/// The upgrade is schema only: the added columns are nullable and the new tables start empty, so no
/// existing row is rewritten.
/// </summary>
public class Script0551AddingApplyRetentionStepExecution : UpgradeScript
{
    /// <summary>
    /// The export documents need no change for this schema.
    /// </summary>
    public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
    {
    }

    /// <summary>
    /// Creation order inside the batch matters. RetentionParallelSlot refers to both
    /// ParallelRetentionExecution and PlannedExecution&lt;MachineRetentionExecution&gt;, so it
    /// comes after both. MachineRetentionExecution follows the transient error detection table it
    /// references. The guidance table's foreign key to Executions.BaseInterruptionExecution
    /// requires that table to exist already, since this batch does not create it.
    /// </summary>
    public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
    {
        // RetentionPolicyExecution and MachineRetentionExecution use nvarchar(450) string keys,
        // because nvarchar(max) cannot be a key column. The columns referencing them,
        // GuidanceForMachineRetentionExecution.ExecutionId and the planned execution WorkItemId,
        // use the same type, since a foreign key column must match the key it references. The
        // ParallelRetentionExecutionId columns added at the top get their foreign keys only in the
        // final two statements. Names such as PlannedExecution<MachineRetentionExecution> work
        // only because they are bracket-quoted.
        commandExecutor.ExecuteNonQuery(@"ALTER TABLE [Executions].[StepExecutionBase] ADD [ParallelRetentionExecutionId] uniqueidentifier NULL;

ALTER TABLE [Executions].[KnownExecutionError] ADD [ParallelRetentionExecutionId] uniqueidentifier NULL;

CREATE TABLE [Executions].[ParallelRetentionExecution] (
    [Id] uniqueidentifier NOT NULL,
    [IsCompleted] bit NOT NULL,
    [OnTaskFailure] int NOT NULL,
    [ShortCircuitOctoParallelExecution] bit NOT NULL,
    [DataVersion] rowversion NOT NULL,
    CONSTRAINT [PK_ParallelRetentionExecution] PRIMARY KEY ([Id])
);

CREATE TABLE [Executions].[RetentionPolicyExecution] (
    [Id] nvarchar(450) NOT NULL,
    [DataVersion] rowversion NOT NULL,
    [IsCompleted] bit NOT NULL,
    CONSTRAINT [PK_RetentionPolicyExecution] PRIMARY KEY ([Id])
);

CREATE TABLE [Executions].[GuidanceForMachineRetentionExecution] (
    [Id] uniqueidentifier NOT NULL,
    [IsCompleted] bit NOT NULL,
    [ActionName] nvarchar(max) NOT NULL,
    [ActionIsRequiredToRun] bit NOT NULL,
    [ExecutionId] nvarchar(450) NULL,
    [IsGuidanceEnabled] bit NOT NULL,
    [ServerTaskId] nvarchar(max) NOT NULL,
    [TaskLogCorrelationId] nvarchar(max) NOT NULL,
    [RelatedDocumentIds] nvarchar(max) NOT NULL,
    [InterruptionExecutionId] uniqueidentifier NULL,
    [RetryCount] int NOT NULL,
    [DataVersion] rowversion NOT NULL,
    CONSTRAINT [PK_GuidanceForMachineRetentionExecution] PRIMARY KEY ([Id]),
    CONSTRAINT [FK_GuidanceForMachineRetentionExecution_BaseInterruptionExecution_InterruptionExecutionId] FOREIGN KEY ([InterruptionExecutionId]) REFERENCES [Executions].[BaseInterruptionExecution] ([Id]),
    CONSTRAINT [FK_GuidanceForMachineRetentionExecution_RetentionPolicyExecution_ExecutionId] FOREIGN KEY ([ExecutionId]) REFERENCES [Executions].[RetentionPolicyExecution] ([Id])
);

CREATE TABLE [Executions].[TransientErrorDetectionForMachineRetentionExecution] (
    [Id] uniqueidentifier NOT NULL,
    [IsCompleted] bit NOT NULL,
    [ExecutionId] uniqueidentifier NULL,
    [DataVersion] rowversion NOT NULL,
    CONSTRAINT [PK_TransientErrorDetectionForMachineRetentionExecution] PRIMARY KEY ([Id]),
    CONSTRAINT [FK_TransientErrorDetectionForMachineRetentionExecution_GuidanceForMachineRetentionExecution_ExecutionId] FOREIGN KEY ([ExecutionId]) REFERENCES [Executions].[GuidanceForMachineRetentionExecution] ([Id])
);

CREATE TABLE [Executions].[MachineRetentionExecution] (
    [Id] nvarchar(450) NOT NULL,
    [MachineId] nvarchar(max) NOT NULL,
    [DataVersion] rowversion NOT NULL,
    [RetentionPolicySets] nvarchar(max) NOT NULL,
    [CurrentRetentionPolicySetIndex] int NOT NULL,
    [CorrelationId] nvarchar(max) NOT NULL,
    [RetentionPeriodQuantityToKeep] int NOT NULL,
    [RetentionPeriodUnit] int NOT NULL,
    [TransientErrorDetectionExecutionId] uniqueidentifier NULL,
    [ChildBlockCorrelationId] nvarchar(max) NULL,
    [IsCompleted] bit NOT NULL,
    CONSTRAINT [PK_MachineRetentionExecution] PRIMARY KEY ([Id]),
    CONSTRAINT [FK_MachineRetentionExecution_TransientErrorDetectionForMachineRetentionExecution_TransientErrorDetectionExecutionId] FOREIGN KEY ([TransientErrorDetectionExecutionId]) REFERENCES [Executions].[TransientErrorDetectionForMachineRetentionExecution] ([Id])
);

CREATE TABLE [Executions].[PlannedExecution<MachineRetentionExecution>] (
    [Id] uniqueidentifier NOT NULL,
    [WorkItemId] nvarchar(450) NULL,
    [Name] nvarchar(max) NOT NULL,
    [CorrelationId] nvarchar(max) NOT NULL,
    [DataVersion] rowversion NOT NULL,
    [ParallelRetentionExecutionId] uniqueidentifier NULL,
    CONSTRAINT [PK_PlannedExecution<MachineRetentionExecution>] PRIMARY KEY ([Id]),
    CONSTRAINT [FK_PlannedExecution<MachineRetentionExecution>_MachineRetentionExecution_WorkItemId] FOREIGN KEY ([WorkItemId]) REFERENCES [Executions].[MachineRetentionExecution] ([Id]),
    CONSTRAINT [FK_PlannedExecution<MachineRetentionExecution>_ParallelRetentionExecution_ParallelRetentionExecutionId] FOREIGN KEY ([ParallelRetentionExecutionId]) REFERENCES [Executions].[ParallelRetentionExecution] ([Id])
);

CREATE TABLE [Executions].[RetentionParallelSlot] (
    [Id] uniqueidentifier NOT NULL,
    [ParallelRetentionExecutionId] uniqueidentifier NULL,
    [CurrentExecutionId] uniqueidentifier NULL,
    [DataVersion] rowversion NOT NULL,
    CONSTRAINT [PK_RetentionParallelSlot] PRIMARY KEY ([Id]),
    CONSTRAINT [FK_RetentionParallelSlot_ParallelRetentionExecution_ParallelRetentionExecutionId] FOREIGN KEY ([ParallelRetentionExecutionId]) REFERENCES [Executions].[ParallelRetentionExecution] ([Id]),
    CONSTRAINT [FK_RetentionParallelSlot_PlannedExecution<MachineRetentionExecution>_CurrentExecutionId] FOREIGN KEY ([CurrentExecutionId]) REFERENCES [Executions].[PlannedExecution<MachineRetentionExecution>] ([Id])
);

CREATE INDEX [IX_StepExecutionBase_ParallelRetentionExecutionId] ON [Executions].[StepExecutionBase] ([ParallelRetentionExecutionId]);

CREATE INDEX [IX_KnownExecutionError_ParallelRetentionExecutionId] ON [Executions].[KnownExecutionError] ([ParallelRetentionExecutionId]);

CREATE INDEX [IX_GuidanceForMachineRetentionExecution_ExecutionId] ON [Executions].[GuidanceForMachineRetentionExecution] ([ExecutionId]);

CREATE INDEX [IX_GuidanceForMachineRetentionExecution_InterruptionExecutionId] ON [Executions].[GuidanceForMachineRetentionExecution] ([InterruptionExecutionId]);

CREATE INDEX [IX_MachineRetentionExecution_TransientErrorDetectionExecutionId] ON [Executions].[MachineRetentionExecution] ([TransientErrorDetectionExecutionId]);

CREATE INDEX [IX_PlannedExecution<MachineRetentionExecution>_ParallelRetentionExecutionId] ON [Executions].[PlannedExecution<MachineRetentionExecution>] ([ParallelRetentionExecutionId]);

CREATE INDEX [IX_PlannedExecution<MachineRetentionExecution>_WorkItemId] ON [Executions].[PlannedExecution<MachineRetentionExecution>] ([WorkItemId]);

CREATE INDEX [IX_RetentionParallelSlot_CurrentExecutionId] ON [Executions].[RetentionParallelSlot] ([CurrentExecutionId]);

CREATE INDEX [IX_RetentionParallelSlot_ParallelRetentionExecutionId] ON [Executions].[RetentionParallelSlot] ([ParallelRetentionExecutionId]);

CREATE INDEX [IX_TransientErrorDetectionForMachineRetentionExecution_ExecutionId] ON [Executions].[TransientErrorDetectionForMachineRetentionExecution] ([ExecutionId]);

ALTER TABLE [Executions].[KnownExecutionError] ADD CONSTRAINT [FK_KnownExecutionError_ParallelRetentionExecution_ParallelRetentionExecutionId] FOREIGN KEY ([ParallelRetentionExecutionId]) REFERENCES [Executions].[ParallelRetentionExecution] ([Id]);

ALTER TABLE [Executions].[StepExecutionBase] ADD CONSTRAINT [FK_StepExecutionBase_ParallelRetentionExecution_ParallelRetentionExecutionId] FOREIGN KEY ([ParallelRetentionExecutionId]) REFERENCES [Executions].[ParallelRetentionExecution] ([Id]);");
    }
}
