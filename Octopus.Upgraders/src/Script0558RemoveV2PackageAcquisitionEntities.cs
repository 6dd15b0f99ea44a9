/*
 * Drops the package-acquisition foreign key, index and columns from two tables in the Executions
 * schema, and leaves export sets unchanged. UpgradeSql sends each statement as its own
 * ExecuteNonQuery call, in a fixed order. The foreign key and index on
 * CalamariExecutionForRegisteringPackageId go first, then seven columns are dropped one at a time.
 * Before each column is dropped, any default constraint on it is removed.
 */
using DbUp.Engine.Output;
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;

namespace Octopus.Upgraders.UpgradeScripts
{
    public class Script0558RemoveV2PackageAcquisitionEntities : UpgradeScript
    {
        /// <summary>
        /// Empty override: the export set is passed through untouched, so only the live database
        /// schema changes.
        /// </summary>
        public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
        {
        }
        
        public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
        {
            // This must run before the column drop further down, because SQL Server will not drop
            // a column that a foreign key constraint still depends on.
            commandExecutor.ExecuteNonQuery("ALTER TABLE [Executions].[AcquisitionTaskPlanExecution] DROP CONSTRAINT [FK_AcquisitionTaskPlanExecution_CalamariExecution_CalamariExecutionForRegisteringPackageId];");
            // The index also depends on CalamariExecutionForRegisteringPackageId, so it must be
            // gone before that column can be dropped.
            commandExecutor.ExecuteNonQuery("DROP INDEX [IX_AcquisitionTaskPlanExecution_CalamariExecutionForRegisteringPackageId] ON [Executions].[AcquisitionTaskPlanExecution];");
            // A default constraint created without an explicit name gets a generated one, so the
            // name is read from sys.default_constraints joined to sys.columns on table and column
            // id. ALTER TABLE cannot take the name from a variable, so the drop runs through
            // dynamic EXEC. When the column has no default, the variable stays NULL and only DROP
            // COLUMN runs. The column must still exist, or DROP COLUMN raises an error. This block
            // targets StepExecutionBase; the remaining blocks target AcquisitionTaskPlanExecution.
            commandExecutor.ExecuteNonQuery(@"DECLARE @var0 sysname;
SELECT @var0 = [d].[name]
FROM [sys].[default_constraints] [d]
INNER JOIN [sys].[columns] [c] ON [d].[parent_column_id] = [c].[column_id] AND [d].[parent_object_id] = [c].[object_id]
WHERE ([d].[parent_object_id] = OBJECT_ID(N'[Executions].[StepExecutionBase]') AND [c].[name] = N'PackageWorkerLeasingExecution');
IF @var0 IS NOT NULL EXEC(N'ALTER TABLE [Executions].[StepExecutionBase] DROP CONSTRAINT [' + @var0 + '];');
ALTER TABLE [Executions].[StepExecutionBase] DROP COLUMN [PackageWorkerLeasingExecution];");
            // With the foreign key and index already removed, only a possible default constraint
            // still blocks this drop.
            commandExecutor.ExecuteNonQuery(@"DECLARE @var1 sysname;
SELECT @var1 = [d].[name]
FROM [sys].[default_constraints] [d]
INNER JOIN [sys].[columns] [c] ON [d].[parent_column_id] = [c].[column_id] AND [d].[parent_object_id] = [c].[object_id]
WHERE ([d].[parent_object_id] = OBJECT_ID(N'[Executions].[AcquisitionTaskPlanExecution]') AND [c].[name] = N'CalamariExecutionForRegisteringPackageId');
IF @var1 IS NOT NULL EXEC(N'ALTER TABLE [Executions].[AcquisitionTaskPlanExecution] DROP CONSTRAINT [' + @var1 + '];');
ALTER TABLE [Executions].[AcquisitionTaskPlanExecution] DROP COLUMN [CalamariExecutionForRegisteringPackageId];");
            // The remaining blocks repeat the same find-default, drop-default, drop-column steps.
            // Each one changes only the column name in its WHERE clause and its DROP COLUMN.
            commandExecutor.ExecuteNonQuery(@"DECLARE @var2 sysname;
SELECT @var2 = [d].[name]
FROM [sys].[default_constraints] [d]
INNER JOIN [sys].[columns] [c] ON [d].[parent_column_id] = [c].[column_id] AND [d].[parent_object_id] = [c].[object_id]
WHERE ([d].[parent_object_id] = OBJECT_ID(N'[Executions].[AcquisitionTaskPlanExecution]') AND [c].[name] = N'FailureOccurred');
IF @var2 IS NOT NULL EXEC(N'ALTER TABLE [Executions].[AcquisitionTaskPlanExecution] DROP CONSTRAINT [' + @var2 + '];');
ALTER TABLE [Executions].[AcquisitionTaskPlanExecution] DROP COLUMN [FailureOccurred];");
            commandExecutor.ExecuteNonQuery(@"DECLARE @var3 sysname;
SELECT @var3 = [d].[name]
FROM [sys].[default_constraints] [d]
INNER JOIN [sys].[columns] [c] ON [d].[parent_column_id] = [c].[column_id] AND [d].[parent_object_id] = [c].[object_id]
WHERE ([d].[parent_object_id] = OBJECT_ID(N'[Executions].[AcquisitionTaskPlanExecution]') AND [c].[name] = N'IsDownloadingOnAgent');
IF @var3 IS NOT NULL EXEC(N'ALTER TABLE [Executions].[AcquisitionTaskPlanExecution] DROP CONSTRAINT [' + @var3 + '];');
ALTER TABLE [Executions].[AcquisitionTaskPlanExecution] DROP COLUMN [IsDownloadingOnAgent];");
            commandExecutor.ExecuteNonQuery(@"DECLARE @var4 sysname;
SELECT @var4 = [d].[name]
FROM [sys].[default_constraints] [d]
INNER JOIN [sys].[columns] [c] ON [d].[parent_column_id] = [c].[column_id] AND [d].[parent_object_id] = [c].[object_id]
WHERE ([d].[parent_object_id] = OBJECT_ID(N'[Executions].[AcquisitionTaskPlanExecution]') AND [c].[name] = N'OutputVariableProgressTracked');
IF @var4 IS NOT NULL EXEC(N'ALTER TABLE [Executions].[AcquisitionTaskPlanExecution] DROP CONSTRAINT [' + @var4 + '];');
ALTER TABLE [Executions].[AcquisitionTaskPlanExecution] DROP COLUMN [OutputVariableProgressTracked];");
            commandExecutor.ExecuteNonQuery(@"DECLARE @var5 sysname;
SELECT @var5 = [d].[name]
FROM [sys].[default_constraints] [d]
INNER JOIN [sys].[columns] [c] ON [d].[parent_column_id] = [c].[column_id] AND [d].[parent_object_id] = [c].[object_id]
WHERE ([d].[parent_object_id] = OBJECT_ID(N'[Executions].[AcquisitionTaskPlanExecution]') AND [c].[name] = N'PackageHasBeenRegisteredSuccessfully');
IF @var5 IS NOT NULL EXEC(N'ALTER TABLE [Executions].[AcquisitionTaskPlanExecution] DROP CONSTRAINT [' + @var5 + '];');
ALTER TABLE [Executions].[AcquisitionTaskPlanExecution] DROP COLUMN [PackageHasBeenRegisteredSuccessfully];");
            commandExecutor.ExecuteNonQuery(@"DECLARE @var6 sysname;
SELECT @var6 = [d].[name]
FROM [sys].[default_constraints] [d]
INNER JOIN [sys].[columns] [c] ON [d].[parent_column_id] = [c].[column_id] AND [d].[parent_object_id] = [c].[object_id]
WHERE ([d].[parent_object_id] = OBJECT_ID(N'[Executions].[AcquisitionTaskPlanExecution]') AND [c].[name] = N'StagedPackage');
IF @var6 IS NOT NULL EXEC(N'ALTER TABLE [Executions].[AcquisitionTaskPlanExecution] DROP CONSTRAINT [' + @var6 + '];');
ALTER TABLE [Executions].[AcquisitionTaskPlanExecution] DROP COLUMN [StagedPackage];");
        }
    }
}
