/*
 * Replaces the shared BaseInterruptionExecution table with three guidance tables: creation, wait
 * and interruption. It first drops the four foreign keys that point at the old table, because SQL
 * Server won't drop a referenced table. It then creates the new tables, indexes them, and points
 * those four foreign keys at the new interruption table. The creation and wait tables must exist
 * before the interruption table, since its foreign keys reference them. The export set is left
 * unchanged.
 */
using DbUp.Engine.Output;
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;

namespace Octopus.Upgraders.UpgradeScripts;

public class Script0623AddGuidanceInterruptions : UpgradeScript
{
    public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
    {
    }

    public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
    {
        // Each of these four drops must run before the DROP TABLE at 244, which fails while any of
        // them still references BaseInterruptionExecution.
        commandExecutor.ExecuteNonQuery(@"ALTER TABLE [Executions].[GuidanceForActionDispatcherExecution] DROP CONSTRAINT [FK_GuidanceForActionDispatcherExecution_BaseInterruptionExecution_InterruptionExecutionId];");
        commandExecutor.ExecuteNonQuery(@"ALTER TABLE [Executions].[GuidanceForActionResumptionExecution] DROP CONSTRAINT [FK_GuidanceForActionResumptionExecution_BaseInterruptionExecution_InterruptionExecutionId];");
        commandExecutor.ExecuteNonQuery(@"ALTER TABLE [Executions].[GuidanceForMachineRetentionExecution] DROP CONSTRAINT [FK_GuidanceForMachineRetentionExecution_BaseInterruptionExecution_InterruptionExecutionId];");
        commandExecutor.ExecuteNonQuery(@"ALTER TABLE [Executions].[GuidanceForNewActionDispatcherExecution] DROP CONSTRAINT [FK_GuidanceForNewActionDispatcherExecution_BaseInterruptionExecution_InterruptionExecutionId];");
        commandExecutor.ExecuteNonQuery(@"DROP TABLE [Executions].[BaseInterruptionExecution];");

        // Id has no default, so inserts must supply it. ExternalInterruptionId is nvarchar(max),
        // which SQL Server cannot use as an index key column, and none of the indexes below use
        // it.
        commandExecutor.ExecuteNonQuery(@"CREATE TABLE [Executions].[BaseGuidanceInterruptionCreationExecution] (
    [Id] uniqueidentifier NOT NULL,
    [Discriminator] nvarchar(55) NOT NULL,
    [ProcessExecutionId] nvarchar(450) NOT NULL,
    [ExternalInterruptionId] nvarchar(max) NULL,
    [IsCompleted] bit NOT NULL,
    CONSTRAINT [PK_BaseGuidanceInterruptionCreationExecution] PRIMARY KEY ([Id])
);");

        // The wait table has the same shape as the creation table but no ExternalInterruptionId
        // column.
        commandExecutor.ExecuteNonQuery(@"CREATE TABLE [Executions].[BaseWaitForGuidanceInterruptionExecution] (
    [Id] uniqueidentifier NOT NULL,
    [Discriminator] nvarchar(55) NOT NULL,
    [ProcessExecutionId] nvarchar(450) NOT NULL,
    [IsCompleted] bit NOT NULL,
    CONSTRAINT [PK_BaseWaitForGuidanceInterruptionExecution] PRIMARY KEY ([Id])
);");

        // DataVersion is a rowversion, which SQL Server changes automatically on every update of
        // the row. ExecutionErrorId is NOT NULL, so each row must point at an existing
        // KnownExecutionError. The creation and wait links are nullable, so a row can exist before
        // either is attached.
        commandExecutor.ExecuteNonQuery(@"CREATE TABLE [Executions].[BaseGuidanceInterruptionExecution] (
    [Id] uniqueidentifier NOT NULL,
    [ExecutionErrorId] uniqueidentifier NOT NULL,
    [IsInterruptionOutcomeRetryExecution] bit NOT NULL,
    [DataVersion] rowversion NOT NULL,
    [Discriminator] nvarchar(34) NOT NULL,
    [ProcessExecutionId] nvarchar(450) NOT NULL,
    [InterruptionCreationExecutionId] uniqueidentifier NULL,
    [WaitForInterruptionExecutionId] uniqueidentifier NULL,
    [IsCompleted] bit NOT NULL,
    CONSTRAINT [PK_BaseGuidanceInterruptionExecution] PRIMARY KEY ([Id]),
    CONSTRAINT [FK_BaseGuidanceInterruptionExecution_BaseGuidanceInterruptionCreationExecution_InterruptionCreationExecutionId] FOREIGN KEY ([InterruptionCreationExecutionId]) REFERENCES [Executions].[BaseGuidanceInterruptionCreationExecution] ([Id]),
    CONSTRAINT [FK_BaseGuidanceInterruptionExecution_BaseWaitForGuidanceInterruptionExecution_WaitForInterruptionExecutionId] FOREIGN KEY ([WaitForInterruptionExecutionId]) REFERENCES [Executions].[BaseWaitForGuidanceInterruptionExecution] ([Id]),
    CONSTRAINT [FK_BaseGuidanceInterruptionExecution_KnownExecutionError_ExecutionErrorId] FOREIGN KEY ([ExecutionErrorId]) REFERENCES [Executions].[KnownExecutionError] ([Id])
);");

        // SQL Server does not index foreign key columns on its own. Each foreign key column and
        // ProcessExecutionId therefore gets its own nonclustered index.
        commandExecutor.ExecuteNonQuery(@"CREATE INDEX [IX_BaseGuidanceInterruptionCreationExecution_ProcessExecutionId] ON [Executions].[BaseGuidanceInterruptionCreationExecution] ([ProcessExecutionId]);");
        commandExecutor.ExecuteNonQuery(@"CREATE INDEX [IX_BaseGuidanceInterruptionExecution_ExecutionErrorId] ON [Executions].[BaseGuidanceInterruptionExecution] ([ExecutionErrorId]);");
        commandExecutor.ExecuteNonQuery(@"CREATE INDEX [IX_BaseGuidanceInterruptionExecution_InterruptionCreationExecutionId] ON [Executions].[BaseGuidanceInterruptionExecution] ([InterruptionCreationExecutionId]);");
        commandExecutor.ExecuteNonQuery(@"CREATE INDEX [IX_BaseGuidanceInterruptionExecution_ProcessExecutionId] ON [Executions].[BaseGuidanceInterruptionExecution] ([ProcessExecutionId]);");
        commandExecutor.ExecuteNonQuery(@"CREATE INDEX [IX_BaseGuidanceInterruptionExecution_WaitForInterruptionExecutionId] ON [Executions].[BaseGuidanceInterruptionExecution] ([WaitForInterruptionExecutionId]);");
        commandExecutor.ExecuteNonQuery(@"CREATE INDEX [IX_BaseWaitForGuidanceInterruptionExecution_ProcessExecutionId] ON [Executions].[BaseWaitForGuidanceInterruptionExecution] ([ProcessExecutionId]);");

        // A new foreign key is checked against existing rows by default. The new
        // BaseGuidanceInterruptionExecution table is empty, so these ADDs succeed only if
        // InterruptionExecutionId holds no non-null values.
        commandExecutor.ExecuteNonQuery(@"ALTER TABLE [Executions].[GuidanceForActionDispatcherExecution] ADD CONSTRAINT [FK_GuidanceForActionDispatcherExecution_BaseGuidanceInterruptionExecution_InterruptionExecutionId] FOREIGN KEY ([InterruptionExecutionId]) REFERENCES [Executions].[BaseGuidanceInterruptionExecution] ([Id]);");
        commandExecutor.ExecuteNonQuery(@"ALTER TABLE [Executions].[GuidanceForActionResumptionExecution] ADD CONSTRAINT [FK_GuidanceForActionResumptionExecution_BaseGuidanceInterruptionExecution_InterruptionExecutionId] FOREIGN KEY ([InterruptionExecutionId]) REFERENCES [Executions].[BaseGuidanceInterruptionExecution] ([Id]);");
        commandExecutor.ExecuteNonQuery(@"ALTER TABLE [Executions].[GuidanceForMachineRetentionExecution] ADD CONSTRAINT [FK_GuidanceForMachineRetentionExecution_BaseGuidanceInterruptionExecution_InterruptionExecutionId] FOREIGN KEY ([InterruptionExecutionId]) REFERENCES [Executions].[BaseGuidanceInterruptionExecution] ([Id]);");
        commandExecutor.ExecuteNonQuery(@"ALTER TABLE [Executions].[GuidanceForNewActionDispatcherExecution] ADD CONSTRAINT [FK_GuidanceForNewActionDispatcherExecution_BaseGuidanceInterruptionExecution_InterruptionExecutionId] FOREIGN KEY ([InterruptionExecutionId]) REFERENCES [Executions].[BaseGuidanceInterruptionExecution] ([Id]);");
    }
}
