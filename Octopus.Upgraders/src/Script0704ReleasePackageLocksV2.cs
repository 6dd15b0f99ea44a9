/*
 * Adds an ExecutionsOctoParallelForReleasePackageLocks column to StepExecutionBase and creates two
 * tables, OctoParallelForReleasePackageLocksExecution and ReleasePackageLockMachineExecution. Each
 * table links to StepExecutionBase through a nullable ReleasePackageLocksStepExecutionId foreign
 * key. The indexes are created last, after both tables exist. Export sets are untouched.
 */
using DbUp.Engine.Output;
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;

namespace Octopus.Upgraders.UpgradeScripts;

public class Script0704ReleasePackageLocksV2 : UpgradeScript
{
    public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
    {
        // Nothing to do
    }

    public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
    {
        // Because the column is nullable, existing step rows get NULL without needing a default.
        commandExecutor.ExecuteNonQuery(@"ALTER TABLE [Executions].[StepExecutionBase] ADD [ExecutionsOctoParallelForReleasePackageLocks] varbinary(max) NULL;");

        // ReleasePackageLockMachineExecutionId is nvarchar(max) with no foreign key, so the
        // database does not enforce this link and it cannot be indexed. DataVersion is stamped by
        // the server. IsCompleted has no default, so each insert must supply it.
        commandExecutor.ExecuteNonQuery(@"CREATE TABLE [Executions].[OctoParallelForReleasePackageLocksExecution] (
    [Id] nvarchar(450) NOT NULL,
    [ReleasePackageLockMachineExecutionId] nvarchar(max) NOT NULL,
    [OctoParallelCorrelationId] nvarchar(max) NOT NULL,
    [DataVersion] rowversion NOT NULL,
    [ProcessExecutionId] nvarchar(450) NOT NULL,
    [ReleasePackageLocksStepExecutionId] nvarchar(450) NULL,
    [IsCompleted] bit NOT NULL,
    CONSTRAINT [PK_OctoParallelForReleasePackageLocksExecution] PRIMARY KEY ([Id]),
    CONSTRAINT [FK_OctoParallelForReleasePackageLocksExecution_StepExecutionBase_ReleasePackageLocksStepExecutionId] FOREIGN KEY ([ReleasePackageLocksStepExecutionId]) REFERENCES [Executions].[StepExecutionBase] ([Id])
);");

        // StepExecutionId is also nvarchar(max) with no constraint;
        // ReleasePackageLocksStepExecutionId is the enforced link to StepExecutionBase.
        commandExecutor.ExecuteNonQuery(@"CREATE TABLE [Executions].[ReleasePackageLockMachineExecution] (
    [Id] nvarchar(450) NOT NULL,
    [StepExecutionId] nvarchar(max) NOT NULL,
    [ReleasePackageLockPlan] varbinary(max) NOT NULL,
    [ProcessExecutionId] nvarchar(450) NOT NULL,
    [ReleasePackageLocksStepExecutionId] nvarchar(450) NULL,
    CONSTRAINT [PK_ReleasePackageLockMachineExecution] PRIMARY KEY ([Id]),
    CONSTRAINT [FK_ReleasePackageLockMachineExecution_StepExecutionBase_ReleasePackageLocksStepExecutionId] FOREIGN KEY ([ReleasePackageLocksStepExecutionId]) REFERENCES [Executions].[StepExecutionBase] ([Id])
);");

        // Each table gets two indexes, one on ProcessExecutionId and one on its foreign key
        // column. Both columns are nvarchar(450), so they fit as index keys.
        commandExecutor.ExecuteNonQuery(@"CREATE INDEX [IX_OctoParallelForReleasePackageLocksExecution_ProcessExecutionId] ON [Executions].[OctoParallelForReleasePackageLocksExecution] ([ProcessExecutionId]);");
        commandExecutor.ExecuteNonQuery(@"CREATE INDEX [IX_OctoParallelForReleasePackageLocksExecution_ReleasePackageLocksStepExecutionId] ON [Executions].[OctoParallelForReleasePackageLocksExecution] ([ReleasePackageLocksStepExecutionId]);");
        commandExecutor.ExecuteNonQuery(@"CREATE INDEX [IX_ReleasePackageLockMachineExecution_ProcessExecutionId] ON [Executions].[ReleasePackageLockMachineExecution] ([ProcessExecutionId]);");
        commandExecutor.ExecuteNonQuery(@"CREATE INDEX [IX_ReleasePackageLockMachineExecution_ReleasePackageLocksStepExecutionId] ON [Executions].[ReleasePackageLockMachineExecution] ([ReleasePackageLocksStepExecutionId]);");
    }
}
