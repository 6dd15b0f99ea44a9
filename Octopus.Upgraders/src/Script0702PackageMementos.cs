/*
 * Creates two memento tables of the same shape, GitResourceMementoItem and PackageMementoItem,
 * indexes each on its two execution-id columns, and renames a StepExecutionBase column. The tables
 * must exist before their indexes, so the CREATE INDEX statements follow them. Export sets are
 * untouched.
 */
using DbUp.Engine.Output;
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;

namespace Octopus.Upgraders.UpgradeScripts;

public class Script0702PackageMementos : UpgradeScript
{
    public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
    {
        // Nothing to do
    }

    public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
    {
        // PackageAcquisitionExecutionId is nullable and references StepExecutionBase, so a memento
        // row can exist without an acquisition step. ProcessExecutionId has no foreign key; it is
        // only indexed.
        commandExecutor.ExecuteNonQuery(@"CREATE TABLE [Executions].[GitResourceMementoItem] (
    [Id] nvarchar(450) NOT NULL,
    [GitResourceIdentity] varbinary(max) NOT NULL,
    [StoredPackage] varbinary(max) NOT NULL,
    [PackageAcquisitionExecutionId] nvarchar(450) NULL,
    [ProcessExecutionId] nvarchar(450) NOT NULL,
    CONSTRAINT [PK_GitResourceMementoItem] PRIMARY KEY ([Id]),
    CONSTRAINT [FK_GitResourceMementoItem_StepExecutionBase_PackageAcquisitionExecutionId] FOREIGN KEY ([PackageAcquisitionExecutionId]) REFERENCES [Executions].[StepExecutionBase] ([Id])
);");

        commandExecutor.ExecuteNonQuery(@"CREATE TABLE [Executions].[PackageMementoItem] (
    [Id] nvarchar(450) NOT NULL,
    [PackageIdentity] varbinary(max) NOT NULL,
    [StoredPackage] varbinary(max) NOT NULL,
    [PackageAcquisitionExecutionId] nvarchar(450) NULL,
    [ProcessExecutionId] nvarchar(450) NOT NULL,
    CONSTRAINT [PK_PackageMementoItem] PRIMARY KEY ([Id]),
    CONSTRAINT [FK_PackageMementoItem_StepExecutionBase_PackageAcquisitionExecutionId] FOREIGN KEY ([PackageAcquisitionExecutionId]) REFERENCES [Executions].[StepExecutionBase] ([Id])
);");
        // The id columns are nvarchar(450) so they fit within SQL Server's index key size limit;
        // nvarchar(max) columns cannot be index keys.
        commandExecutor.ExecuteNonQuery(@"CREATE INDEX [IX_GitResourceMementoItem_PackageAcquisitionExecutionId] ON [Executions].[GitResourceMementoItem] ([PackageAcquisitionExecutionId]);");
        commandExecutor.ExecuteNonQuery(@"CREATE INDEX [IX_GitResourceMementoItem_ProcessExecutionId] ON [Executions].[GitResourceMementoItem] ([ProcessExecutionId]);");
        commandExecutor.ExecuteNonQuery(@"CREATE INDEX [IX_PackageMementoItem_PackageAcquisitionExecutionId] ON [Executions].[PackageMementoItem] ([PackageAcquisitionExecutionId]);");
        commandExecutor.ExecuteNonQuery(@"CREATE INDEX [IX_PackageMementoItem_ProcessExecutionId] ON [Executions].[PackageMementoItem] ([ProcessExecutionId]);");
        // sp_rename takes the old column as a schema.table.column path and the new name on its
        // own. Any code still reading the ExecutionsOctoParallel name fails after this runs.
        commandExecutor.ExecuteNonQuery(
            @"EXEC sp_rename N'[Executions].[StepExecutionBase].[ExecutionsOctoParallel]', N'ExecutionsOctoParallelForSinglePackageExecutions', N'COLUMN';");
    }
}
