/*
 * Adds package worker leasing to the execution tables: a nullable PackageWorkerLeasingExecutionId
 * column on StepExecutionBase, a PackageWorkerLeasingExecution table, an
 * ExecutionsDependencyActionExecution table that may point at it, indexes, and finally the foreign
 * key from StepExecutionBase. The column is added before the table it will reference exists, so
 * the foreign key can only be attached in the last statement; moving that statement earlier makes
 * it fail.
 */
using DbUp.Engine.Output;
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;

namespace Octopus.Upgraders.UpgradeScripts;

public class Script0712PackageAcquisitionPlanningSideEffect : UpgradeScript
{
    public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
    {
    }

    public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
    {
        // The column is added as NULL so existing StepExecutionBase rows can take it without a
        // default; a NOT NULL column without a default would fail on a non-empty table.
        commandExecutor.ExecuteNonQuery(@"
ALTER TABLE [Executions].[StepExecutionBase] ADD [PackageWorkerLeasingExecutionId] uniqueidentifier NULL;
");

        commandExecutor.ExecuteNonQuery(@"
CREATE TABLE [Executions].[PackageWorkerLeasingExecution] (
    [Id] uniqueidentifier NOT NULL,
    [DataVersion] rowversion NOT NULL,
    [ProcessExecutionId] nvarchar(450) NOT NULL,
    CONSTRAINT [PK_PackageWorkerLeasingExecution] PRIMARY KEY ([Id])
);
");

        // This table is created after PackageWorkerLeasingExecution because its inline foreign key
        // needs that table. The three varbinary(max) NOT NULL columns must be supplied on every
        // insert, while the three dependency columns may stay NULL.
        commandExecutor.ExecuteNonQuery(@"
CREATE TABLE [Executions].[ExecutionsDependencyActionExecution] (
    [Id] nvarchar(450) NOT NULL,
    [DataVersion] rowversion NOT NULL,
    [IsComplete] bit NOT NULL,
    [IsRequiredOnServer] bit NOT NULL,
    [PackageDependency] varbinary(max) NULL,
    [GitResourceDependency] varbinary(max) NULL,
    [NoPackageDependency] varbinary(max) NULL,
    [MachineRequiringPackageExecutions] varbinary(max) NOT NULL,
    [MachinesRequiringPackage] varbinary(max) NOT NULL,
    [WorkersRequiringPackages] varbinary(max) NOT NULL,
    [PackageWorkerLeasingExecutionId] uniqueidentifier NULL,
    [ProcessExecutionId] nvarchar(450) NOT NULL,
    CONSTRAINT [PK_ExecutionsDependencyActionExecution] PRIMARY KEY ([Id]),
    CONSTRAINT [FK_ExecutionsDependencyActionExecution_PackageWorkerLeasingExecution_PackageWorkerLeasingExecutionId] FOREIGN KEY ([PackageWorkerLeasingExecutionId]) REFERENCES [Executions].[PackageWorkerLeasingExecution] ([Id])
);
");

        commandExecutor.ExecuteNonQuery(@"
CREATE INDEX [IX_StepExecutionBase_PackageWorkerLeasingExecutionId] ON [Executions].[StepExecutionBase] ([PackageWorkerLeasingExecutionId]);
");

        commandExecutor.ExecuteNonQuery(@"
CREATE INDEX [IX_ExecutionsDependencyActionExecution_PackageWorkerLeasingExecutionId] ON [Executions].[ExecutionsDependencyActionExecution] ([PackageWorkerLeasingExecutionId]);
");

        commandExecutor.ExecuteNonQuery(@"
CREATE INDEX [IX_ExecutionsDependencyActionExecution_ProcessExecutionId] ON [Executions].[ExecutionsDependencyActionExecution] ([ProcessExecutionId]);
");

        commandExecutor.ExecuteNonQuery(@"
CREATE INDEX [IX_PackageWorkerLeasingExecution_ProcessExecutionId] ON [Executions].[PackageWorkerLeasingExecution] ([ProcessExecutionId]);
");

        // This statement runs last because it needs both the new column and the
        // PackageWorkerLeasingExecution table. Existing rows hold NULL in the column, which the
        // constraint accepts.
        commandExecutor.ExecuteNonQuery(@"
ALTER TABLE [Executions].[StepExecutionBase] ADD CONSTRAINT [FK_StepExecutionBase_PackageWorkerLeasingExecution_PackageWorkerLeasingExecutionId] FOREIGN KEY ([PackageWorkerLeasingExecutionId]) REFERENCES [Executions].[PackageWorkerLeasingExecution] ([Id]);
");
    }
}
