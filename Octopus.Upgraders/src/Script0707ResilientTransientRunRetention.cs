/*
 * Adds Executions-schema tables that record package retention runs together with their
 * per-machine, guidance, transient-error and parallel stages, linked by foreign keys.
 * StepExecutionBase first gains a nullable PackageRetentionExecutionId column. The five tables are
 * then created with each referenced table before the tables that reference it, and the indexes
 * follow. The StepExecutionBase foreign key comes last, once its target exists. Each statement
 * runs on its own, and the export set is unchanged.
 */
using DbUp.Engine.Output;
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;

namespace Octopus.Upgraders.UpgradeScripts
{
    public class Script0707ResilientTransientRunRetention : UpgradeScript
    {
        public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
        {
        }

        public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
        {
            // The column is nullable so existing step executions need no value. Its foreign key
            // has to wait until the end, because PackageRetentionExecution does not exist yet.
            commandExecutor.ExecuteNonQuery(@"ALTER TABLE [Executions].[StepExecutionBase] ADD [PackageRetentionExecutionId] nvarchar(450) NULL;");
            // Created first because StepExecutionBase and OctoParallelForPackageRetentionExecution
            // both reference its Id. ProcessExecutionId and StepExecutionId are nvarchar(max)
            // here, which cannot be an index key, so no index below covers them.
            commandExecutor.ExecuteNonQuery(@"CREATE TABLE [Executions].[PackageRetentionExecution] (
    [Id] nvarchar(450) NOT NULL,
    [ProcessExecutionId] nvarchar(max) NOT NULL,
    [StepExecutionId] nvarchar(max) NOT NULL,
    [PlannedStep] varbinary(max) NOT NULL,
    [OctoParallelForRetention] varbinary(max) NULL,
    [DataVersion] rowversion NOT NULL,
    [IsCompleted] bit NOT NULL,
    CONSTRAINT [PK_PackageRetentionExecution] PRIMARY KEY ([Id])
);");
            // Created before the guidance table, whose ExecutionId foreign key points here.
            commandExecutor.ExecuteNonQuery(@"CREATE TABLE [Executions].[PackageRetentionOnMachineExecution] (
    [Id] nvarchar(450) NOT NULL,
    [DataVersion] rowversion NOT NULL,
    [ProcessExecutionId] nvarchar(450) NOT NULL,
    [IsCompleted] bit NOT NULL,
    CONSTRAINT [PK_PackageRetentionOnMachineExecution] PRIMARY KEY ([Id])
);");
            // Guidance rows have a uniqueidentifier key and two nullable parents. One is
            // BaseGuidanceInterruptionExecution, which must already exist in the database for this
            // statement to succeed. The other is the per-machine table created just above.
            commandExecutor.ExecuteNonQuery(@"CREATE TABLE [Executions].[GuidanceForPackageRetentionExecution] (
    [Id] uniqueidentifier NOT NULL,
    [ProcessExecutionId] nvarchar(450) NOT NULL,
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
    CONSTRAINT [PK_GuidanceForPackageRetentionExecution] PRIMARY KEY ([Id]),
    CONSTRAINT [FK_GuidanceForPackageRetentionExecution_BaseGuidanceInterruptionExecution_InterruptionExecutionId] FOREIGN KEY ([InterruptionExecutionId]) REFERENCES [Executions].[BaseGuidanceInterruptionExecution] ([Id]),
    CONSTRAINT [FK_GuidanceForPackageRetentionExecution_PackageRetentionOnMachineExecution_ExecutionId] FOREIGN KEY ([ExecutionId]) REFERENCES [Executions].[PackageRetentionOnMachineExecution] ([Id])
);");
            // Follows the guidance table because its ExecutionId references guidance rows by
            // uniqueidentifier; that reference may be NULL.
            commandExecutor.ExecuteNonQuery(@"CREATE TABLE [Executions].[TransientErrorDetectionForPackageRetentionExecution] (
    [Id] uniqueidentifier NOT NULL,
    [ProcessExecutionId] nvarchar(450) NOT NULL,
    [IsCompleted] bit NOT NULL,
    [ExecutionId] uniqueidentifier NULL,
    [DataVersion] rowversion NOT NULL,
    CONSTRAINT [PK_TransientErrorDetectionForPackageRetentionExecution] PRIMARY KEY ([Id]),
    CONSTRAINT [FK_TransientErrorDetectionForPackageRetentionExecution_GuidanceForPackageRetentionExecution_ExecutionId] FOREIGN KEY ([ExecutionId]) REFERENCES [Executions].[GuidanceForPackageRetentionExecution] ([Id])
);");
            // Created last of the tables because it references both PackageRetentionExecution and
            // the transient error detection table. Both references are nullable.
            commandExecutor.ExecuteNonQuery(@"CREATE TABLE [Executions].[OctoParallelForPackageRetentionExecution] (
    [Id] nvarchar(450) NOT NULL,
    [DataVersion] rowversion NOT NULL,
    [TransientErrorDetectionExecutionId] uniqueidentifier NULL,
    [IdempotentCalamariCommand] varbinary(max) NOT NULL,
    [PackageRetentionExecutionId] nvarchar(450) NULL,
    [ProcessExecutionId] nvarchar(450) NOT NULL,
    [IsCompleted] bit NOT NULL,
    CONSTRAINT [PK_OctoParallelForPackageRetentionExecution] PRIMARY KEY ([Id]),
    CONSTRAINT [FK_OctoParallelForPackageRetentionExecution_PackageRetentionExecution_PackageRetentionExecutionId] FOREIGN KEY ([PackageRetentionExecutionId]) REFERENCES [Executions].[PackageRetentionExecution] ([Id]),
    CONSTRAINT [FK_OctoParallelForPackageRetentionExecution_TransientErrorDetectionExecution] FOREIGN KEY ([TransientErrorDetectionExecutionId]) REFERENCES [Executions].[TransientErrorDetectionForPackageRetentionExecution] ([Id])
);");
            // The indexes need every table to exist. Each foreign key column and each
            // ProcessExecutionId column gets its own non-unique index, because SQL Server does not
            // index foreign key columns automatically.
            commandExecutor.ExecuteNonQuery(@"CREATE INDEX [IX_StepExecutionBase_PackageRetentionExecutionId] ON [Executions].[StepExecutionBase] ([PackageRetentionExecutionId]);");
            commandExecutor.ExecuteNonQuery(@"CREATE INDEX [IX_GuidanceForPackageRetentionExecution_ExecutionId] ON [Executions].[GuidanceForPackageRetentionExecution] ([ExecutionId]);");
            commandExecutor.ExecuteNonQuery(@"CREATE INDEX [IX_GuidanceForPackageRetentionExecution_InterruptionExecutionId] ON [Executions].[GuidanceForPackageRetentionExecution] ([InterruptionExecutionId]);");
            commandExecutor.ExecuteNonQuery(@"CREATE INDEX [IX_GuidanceForPackageRetentionExecution_ProcessExecutionId] ON [Executions].[GuidanceForPackageRetentionExecution] ([ProcessExecutionId]);");
            commandExecutor.ExecuteNonQuery(@"CREATE INDEX [IX_OctoParallelForPackageRetentionExecution_PackageRetentionExecutionId] ON [Executions].[OctoParallelForPackageRetentionExecution] ([PackageRetentionExecutionId]);");
            commandExecutor.ExecuteNonQuery(@"CREATE INDEX [IX_OctoParallelForPackageRetentionExecution_ProcessExecutionId] ON [Executions].[OctoParallelForPackageRetentionExecution] ([ProcessExecutionId]);");
            commandExecutor.ExecuteNonQuery(@"CREATE INDEX [IX_OctoParallelForPackageRetentionExecution_TransientErrorDetectionExecutionId] ON [Executions].[OctoParallelForPackageRetentionExecution] ([TransientErrorDetectionExecutionId]);");
            commandExecutor.ExecuteNonQuery(@"CREATE INDEX [IX_PackageRetentionOnMachineExecution_ProcessExecutionId] ON [Executions].[PackageRetentionOnMachineExecution] ([ProcessExecutionId]);");
            commandExecutor.ExecuteNonQuery(@"CREATE INDEX [IX_TransientErrorDetectionForPackageRetentionExecution_ExecutionId] ON [Executions].[TransientErrorDetectionForPackageRetentionExecution] ([ExecutionId]);");
            commandExecutor.ExecuteNonQuery(@"CREATE INDEX [IX_TransientErrorDetectionForPackageRetentionExecution_ProcessExecutionId] ON [Executions].[TransientErrorDetectionForPackageRetentionExecution] ([ProcessExecutionId]);");
            // Added only now because the column existed before the table it references. Existing
            // rows pass the check, since their new column is NULL.
            commandExecutor.ExecuteNonQuery(@"ALTER TABLE [Executions].[StepExecutionBase] ADD CONSTRAINT [FK_StepExecutionBase_PackageRetentionExecution_PackageRetentionExecutionId] FOREIGN KEY ([PackageRetentionExecutionId]) REFERENCES [Executions].[PackageRetentionExecution] ([Id]);");
        }
    }
}
