/*
 * Creates the tables that record the resumption of a process execution's current steps, plus a
 * table of interruptions per process execution, and then indexes them. The resume records form a
 * chain: one resume row per process execution, transient-error detection rows under it, a guidance
 * row per detection row, and one action resumption row per guidance row. Foreign keys cascade
 * deletes down that chain from ProcessExecutions. That is why the tables are created parent first
 * and the indexes last.
 */
using DbUp.Engine.Output;
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;

namespace Octopus.Upgraders.UpgradeScripts;

public class Script0591AddResumableExecutions : UpgradeScript
{
    public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
    {
    }

    public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
    {
        // Interruption rows hang off a process execution and are deleted with it. Completed,
        // CanProceed, Notes and the ResponsibleUser_* columns are nullable, so rows may leave them
        // empty.
        commandExecutor.ExecuteNonQuery(@"CREATE TABLE [Executions].[ExecutionsBaseInterruption] (
    [Id] nvarchar(450) NOT NULL,
    [Completed] datetimeoffset NULL,
    [Discriminator] nvarchar(55) NOT NULL,
    [ProcessExecutionId] nvarchar(450) NULL,
    [CanProceed] bit NULL,
    [Notes] nvarchar(max) NULL,
    [ResponsibleUser_Id] nvarchar(max) NULL,
    [ResponsibleUser_Username] nvarchar(max) NULL,
    [ResponsibleUser_DisplayName] nvarchar(max) NULL,
    [ResponsibleUser_EmailAddress] nvarchar(max) NULL,
    CONSTRAINT [PK_ExecutionsBaseInterruption] PRIMARY KEY ([Id]),
    CONSTRAINT [FK_ExecutionsBaseInterruption_ProcessExecutions_ProcessExecutionId] FOREIGN KEY ([ProcessExecutionId]) REFERENCES [Executions].[ProcessExecutions] ([Id]) ON DELETE CASCADE
);");

        // IsCompleted has no default, so every insert must set it. A unique index created further
        // down allows at most one resume row per process execution.
        commandExecutor.ExecuteNonQuery(@"CREATE TABLE [Executions].[ResumeCurrentStepsExecution] (
    [Id] nvarchar(450) NOT NULL,
    [ProcessExecutionId] nvarchar(450) NOT NULL,
    [IsCompleted] bit NOT NULL,
    CONSTRAINT [PK_ResumeCurrentStepsExecution] PRIMARY KEY ([Id]),
    CONSTRAINT [FK_ResumeCurrentStepsExecution_ProcessExecutions_ProcessExecutionId] FOREIGN KEY ([ProcessExecutionId]) REFERENCES [Executions].[ProcessExecutions] ([Id]) ON DELETE CASCADE
);");

        // The key is a uniqueidentifier, unlike the nvarchar keys of the two tables above.
        // DataVersion has no default, so the inserting code must fill it.
        commandExecutor.ExecuteNonQuery(@"CREATE TABLE [Executions].[TransientErrorDetectionForActionResumptionExecution] (
    [Id] uniqueidentifier NOT NULL,
    [ResumeCurrentStepsExecutionId] nvarchar(450) NOT NULL,
    [IsCompleted] bit NOT NULL,
    [DataVersion] varbinary(max) NOT NULL,
    CONSTRAINT [PK_TransientErrorDetectionForActionResumptionExecution] PRIMARY KEY ([Id]),
    CONSTRAINT [FK_TransientErrorDetectionForActionResumptionExecution_ResumeCurrentStepsExecution_ResumeCurrentStepsExecutionId] FOREIGN KEY ([ResumeCurrentStepsExecutionId]) REFERENCES [Executions].[ResumeCurrentStepsExecution] ([Id]) ON DELETE CASCADE
);");

        // InterruptionExecutionId is optional, and its foreign key uses NO ACTION, so the
        // referenced row cannot be deleted while this row points at it. Deleting the parent
        // detection row still cascades here.
        commandExecutor.ExecuteNonQuery(@"CREATE TABLE [Executions].[GuidanceForActionResumptionExecution] (
    [Id] uniqueidentifier NOT NULL,
    [TransientErrorDetectionExecutionId] uniqueidentifier NOT NULL,
    [IsCompleted] bit NOT NULL,
    [ActionName] nvarchar(max) NOT NULL,
    [ActionIsRequiredToRun] bit NOT NULL,
    [IsGuidanceEnabled] bit NOT NULL,
    [ServerTaskId] nvarchar(max) NOT NULL,
    [TaskLogCorrelationId] nvarchar(max) NOT NULL,
    [RelatedDocumentIds] nvarchar(max) NOT NULL,
    [InterruptionExecutionId] uniqueidentifier NULL,
    [RetryCount] int NOT NULL,
    [DataVersion] varbinary(max) NOT NULL,
    CONSTRAINT [PK_GuidanceForActionResumptionExecution] PRIMARY KEY ([Id]),
    CONSTRAINT [FK_GuidanceForActionResumptionExecution_BaseInterruptionExecution_InterruptionExecutionId] FOREIGN KEY ([InterruptionExecutionId]) REFERENCES [Executions].[BaseInterruptionExecution] ([Id]) ON DELETE NO ACTION,
    CONSTRAINT [FK_GuidanceForActionResumptionExecution_TransientErrorDetectionForActionResumptionExecution_TransientErrorDetectionExecutionId] FOREIGN KEY ([TransientErrorDetectionExecutionId]) REFERENCES [Executions].[TransientErrorDetectionForActionResumptionExecution] ([Id]) ON DELETE CASCADE
);");

        // Rows are removed by cascade when their guidance row is deleted.
        commandExecutor.ExecuteNonQuery(@"CREATE TABLE [Executions].[ActionResumptionExecution] (
    [Id] nvarchar(450) NOT NULL,
    [GuidanceExecutionId] uniqueidentifier NOT NULL,
    [OrdinalIndex] int NOT NULL,
    [StepId] nvarchar(max) NOT NULL,
    [ActionId] nvarchar(max) NOT NULL,
    [Discriminator] nvarchar(55) NOT NULL,
    [IsCompleted] bit NOT NULL,
    CONSTRAINT [PK_ActionResumptionExecution] PRIMARY KEY ([Id]),
    CONSTRAINT [FK_ActionResumptionExecution_GuidanceForActionResumptionExecution_GuidanceExecutionId] FOREIGN KEY ([GuidanceExecutionId]) REFERENCES [Executions].[GuidanceForActionResumptionExecution] ([Id]) ON DELETE CASCADE
);");

        // Unique, so each guidance row has at most one action resumption row.
        commandExecutor.ExecuteNonQuery(@"CREATE UNIQUE INDEX [IX_ActionResumptionExecution_GuidanceExecutionId] ON [Executions].[ActionResumptionExecution] ([GuidanceExecutionId]);");

        // Indexes the foreign key column for lookups and cascading deletes by process execution.
        commandExecutor.ExecuteNonQuery(@"CREATE INDEX [IX_ExecutionsBaseInterruption_ProcessExecutionId] ON [Executions].[ExecutionsBaseInterruption] ([ProcessExecutionId]);");

        commandExecutor.ExecuteNonQuery(@"CREATE INDEX [IX_GuidanceForActionResumptionExecution_InterruptionExecutionId] ON [Executions].[GuidanceForActionResumptionExecution] ([InterruptionExecutionId]);");

        // Unique, so each transient-error detection row has at most one guidance row.
        commandExecutor.ExecuteNonQuery(@"CREATE UNIQUE INDEX [IX_GuidanceForActionResumptionExecution_TransientErrorDetectionExecutionId] ON [Executions].[GuidanceForActionResumptionExecution] ([TransientErrorDetectionExecutionId]);");

        commandExecutor.ExecuteNonQuery(@"CREATE UNIQUE INDEX [IX_ResumeCurrentStepsExecution_ProcessExecutionId] ON [Executions].[ResumeCurrentStepsExecution] ([ProcessExecutionId]);");

        // Non-unique: one resume row can have several detection rows.
        commandExecutor.ExecuteNonQuery(@"CREATE INDEX [IX_TransientErrorDetectionForActionResumptionExecution_ResumeCurrentStepsExecutionId] ON [Executions].[TransientErrorDetectionForActionResumptionExecution] ([ResumeCurrentStepsExecutionId]);");
    }
}
