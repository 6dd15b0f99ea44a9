/*
 * Reshapes the execution schema. Two columns are dropped from [Executions].[StepExecutionBase] and
 * a nullable binary column is added to it. Then four tables are created, each holding a
 * ProcessExecutionId and an IsCompleted flag, and linked by foreign keys into a chain. Because
 * every CREATE TABLE declares its foreign keys inline, the tables are created in dependency order:
 * single-package, guidance, transient-error detection, then parallel. The foreign key and
 * ProcessExecutionId columns are indexed last, and export sets are left unchanged.
 */
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;
using DbUp.Engine.Output;

namespace Octopus.Upgraders.UpgradeScripts;

public class Script0701SinglePackageAcquisitionSideEffects : UpgradeScript
{
    public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
    {
    }

    public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
    {
        // SQL Server refuses to drop a column that is still bound to a default constraint. So any
        // default on CurrentPhase is found by name and dropped before the DROP COLUMN.
        commandExecutor.ExecuteNonQuery("DECLARE @var0 sysname;\nSELECT @var0 = [d].[name]\nFROM [sys].[default_constraints] [d]\nINNER JOIN [sys].[columns] [c] ON [d].[parent_column_id] = [c].[column_id] AND [d].[parent_object_id] = [c].[object_id]\nWHERE ([d].[parent_object_id] = OBJECT_ID(N'[Executions].[StepExecutionBase]') AND [c].[name] = N'CurrentPhase');\nIF @var0 IS NOT NULL EXEC(N'ALTER TABLE [Executions].[StepExecutionBase] DROP CONSTRAINT [' + @var0 + '];');\nALTER TABLE [Executions].[StepExecutionBase] DROP COLUMN [CurrentPhase];");
        // This column is dropped without a constraint lookup, so the statement succeeds only if
        // nothing depends on it. The added column is nullable, which lets existing rows take NULL.
        commandExecutor.ExecuteNonQuery("ALTER TABLE [Executions].[StepExecutionBase] DROP COLUMN [DependenciesRequiredByActionBeforeLeasing];\nALTER TABLE [Executions].[StepExecutionBase] ADD [ExecutionsOctoParallel] varbinary(max) NULL;");
        // Unlike the uniqueidentifier keys of the next two tables, this table has a string key.
        // The guidance table's ExecutionId is therefore nvarchar(450), matching it.
        commandExecutor.ExecuteNonQuery("CREATE TABLE [Executions].[PackageAcquisitionSinglePackageExecution] (\n    [Id] nvarchar(450) NOT NULL,\n    [DataVersion] rowversion NOT NULL,\n    [AcquisitionTaskPlanExecutionId] nvarchar(max) NOT NULL,\n    [ProcessExecutionId] nvarchar(450) NOT NULL,\n    [IsCompleted] bit NOT NULL,\n    CONSTRAINT [PK_PackageAcquisitionSinglePackageExecution] PRIMARY KEY ([Id])\n);");
        // The CREATE fails unless [Executions].[BaseGuidanceInterruptionExecution] already exists.
        // Both foreign key columns are nullable, so a guidance row can be stored before it is
        // linked.
        commandExecutor.ExecuteNonQuery("CREATE TABLE [Executions].[GuidanceForPackageAcquisitionExecution] (\n    [Id] uniqueidentifier NOT NULL,\n    [ProcessExecutionId] nvarchar(450) NOT NULL,\n    [IsCompleted] bit NOT NULL,\n    [ActionName] nvarchar(max) NOT NULL,\n    [ActionIsRequiredToRun] bit NOT NULL,\n    [ExecutionId] nvarchar(450) NULL,\n    [IsGuidanceEnabled] bit NOT NULL,\n    [ServerTaskId] nvarchar(max) NOT NULL,\n    [TaskLogCorrelationId] nvarchar(max) NOT NULL,\n    [RelatedDocumentIds] nvarchar(max) NOT NULL,\n    [InterruptionExecutionId] uniqueidentifier NULL,\n    [RetryCount] int NOT NULL,\n    [DataVersion] rowversion NOT NULL,\n    CONSTRAINT [PK_GuidanceForPackageAcquisitionExecution] PRIMARY KEY ([Id]),\n    CONSTRAINT [FK_GuidanceForPackageAcquisitionExecution_BaseGuidanceInterruptionExecution_InterruptionExecutionId] FOREIGN KEY ([InterruptionExecutionId]) REFERENCES [Executions].[BaseGuidanceInterruptionExecution] ([Id]),\n    CONSTRAINT [FK_GuidanceForPackageAcquisitionExecution_PackageAcquisitionSinglePackageExecution_ExecutionId] FOREIGN KEY ([ExecutionId]) REFERENCES [Executions].[PackageAcquisitionSinglePackageExecution] ([Id])\n);");
        // ExecutionId is a uniqueidentifier here so that it matches the guidance table's Id, which
        // it references.
        commandExecutor.ExecuteNonQuery("CREATE TABLE [Executions].[TransientErrorDetectionForPackageAcquisitionExecution] (\n    [Id] uniqueidentifier NOT NULL,\n    [ProcessExecutionId] nvarchar(450) NOT NULL,\n    [IsCompleted] bit NOT NULL,\n    [ExecutionId] uniqueidentifier NULL,\n    [DataVersion] rowversion NOT NULL,\n    CONSTRAINT [PK_TransientErrorDetectionForPackageAcquisitionExecution] PRIMARY KEY ([Id]),\n    CONSTRAINT [FK_TransientErrorDetectionForPackageAcquisitionExecution_GuidanceForPackageAcquisitionExecution_ExecutionId] FOREIGN KEY ([ExecutionId]) REFERENCES [Executions].[GuidanceForPackageAcquisitionExecution] ([Id])\n);");
        // This table references both StepExecutionBase and the transient-error table. Both of
        // those must already exist, and both link columns allow NULL. The long constraint name
        // stays within SQL Server's 128-character limit for identifiers.
        commandExecutor.ExecuteNonQuery("CREATE TABLE [Executions].[OctoParallelForPackageAcquisitionExecution] (\n    [Id] nvarchar(450) NOT NULL,\n    [OctoParallelCorrelationId] nvarchar(max) NOT NULL,\n    [DataVersion] rowversion NOT NULL,\n    [AcquisitionTaskPlanExecutionId] nvarchar(max) NOT NULL,\n    [TransientErrorDetectionExecutionId] uniqueidentifier NULL,\n    [PackageAcquisitionExecutionId] nvarchar(450) NULL,\n    [ProcessExecutionId] nvarchar(450) NOT NULL,\n    [IsCompleted] bit NOT NULL,\n    CONSTRAINT [PK_OctoParallelForPackageAcquisitionExecution] PRIMARY KEY ([Id]),\n    CONSTRAINT [FK_OctoParallelForPackageAcquisitionExecution_StepExecutionBase_PackageAcquisitionExecutionId] FOREIGN KEY ([PackageAcquisitionExecutionId]) REFERENCES [Executions].[StepExecutionBase] ([Id]),\n    CONSTRAINT [FK_OctoParallelForPackageAcquisitionExecution_TransientErrorDetectionForPackageAcquisitionExecution_TransientErrorDetectionExeId] FOREIGN KEY ([TransientErrorDetectionExecutionId]) REFERENCES [Executions].[TransientErrorDetectionForPackageAcquisitionExecution] ([Id])\n);");
        // SQL Server does not index foreign key columns itself. The indexes below back each
        // foreign key for joins and for the checks made when a referenced row is deleted.
        commandExecutor.ExecuteNonQuery("CREATE INDEX [IX_GuidanceForPackageAcquisitionExecution_ExecutionId] ON [Executions].[GuidanceForPackageAcquisitionExecution] ([ExecutionId]);");
        commandExecutor.ExecuteNonQuery("CREATE INDEX [IX_GuidanceForPackageAcquisitionExecution_InterruptionExecutionId] ON [Executions].[GuidanceForPackageAcquisitionExecution] ([InterruptionExecutionId]);");
        // Each table in the chain also gets an index on ProcessExecutionId, for finding its rows
        // by process execution.
        commandExecutor.ExecuteNonQuery("CREATE INDEX [IX_GuidanceForPackageAcquisitionExecution_ProcessExecutionId] ON [Executions].[GuidanceForPackageAcquisitionExecution] ([ProcessExecutionId]);");
        // Both link columns of the parallel table are indexed separately, since each one points to
        // a different parent table.
        commandExecutor.ExecuteNonQuery("CREATE INDEX [IX_OctoParallelForPackageAcquisitionExecution_PackageAcquisitionExecutionId] ON [Executions].[OctoParallelForPackageAcquisitionExecution] ([PackageAcquisitionExecutionId]);");
        commandExecutor.ExecuteNonQuery("CREATE INDEX [IX_OctoParallelForPackageAcquisitionExecution_ProcessExecutionId] ON [Executions].[OctoParallelForPackageAcquisitionExecution] ([ProcessExecutionId]);");
        commandExecutor.ExecuteNonQuery("CREATE INDEX [IX_OctoParallelForPackageAcquisitionExecution_TransientErrorDetectionExecutionId] ON [Executions].[OctoParallelForPackageAcquisitionExecution] ([TransientErrorDetectionExecutionId]);");
        commandExecutor.ExecuteNonQuery("CREATE INDEX [IX_PackageAcquisitionSinglePackageExecution_ProcessExecutionId] ON [Executions].[PackageAcquisitionSinglePackageExecution] ([ProcessExecutionId]);");
        // This index covers the link to the guidance table, which is checked whenever a guidance
        // row is deleted.
        commandExecutor.ExecuteNonQuery("CREATE INDEX [IX_TransientErrorDetectionForPackageAcquisitionExecution_ExecutionId] ON [Executions].[TransientErrorDetectionForPackageAcquisitionExecution] ([ExecutionId]);");
        commandExecutor.ExecuteNonQuery("CREATE INDEX [IX_TransientErrorDetectionForPackageAcquisitionExecution_ProcessExecutionId] ON [Executions].[TransientErrorDetectionForPackageAcquisitionExecution] ([ProcessExecutionId]);");
    }
}
