/*
 * Retypes and indexes the ProcessExecutionId column on three tables in the Executions schema:
 * ScriptExecution, CalamariExecution and AcquisitionTaskPlanExecution. For each table it first
 * drops any default constraint bound to that column, then changes the column to nvarchar(450) NOT
 * NULL. Only after all three columns are altered does it create a nonclustered index on each one.
 * Export sets are left as they are.
 */
using DbUp.Engine.Output;
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;

namespace Octopus.Upgraders.UpgradeScripts
{
    public class Script0708AddIndexToMissingTableFKs : UpgradeScript
    {
        public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
        {
        }

        public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
        {
            // The default constraint's name is read from the catalog at run time, so it can only
            // be dropped through dynamic EXEC. SQL Server refuses ALTER COLUMN while a default is
            // bound to the column. If there is no default, @var0 stays NULL and only the ALTER
            // runs, which fails if any existing row holds NULL.
            commandExecutor.ExecuteNonQuery(@"DECLARE @var0 sysname;
SELECT @var0 = [d].[name]
FROM [sys].[default_constraints] [d]
INNER JOIN [sys].[columns] [c] ON [d].[parent_column_id] = [c].[column_id] AND [d].[parent_object_id] = [c].[object_id]
WHERE ([d].[parent_object_id] = OBJECT_ID(N'[Executions].[ScriptExecution]') AND [c].[name] = N'ProcessExecutionId');
IF @var0 IS NOT NULL EXEC(N'ALTER TABLE [Executions].[ScriptExecution] DROP CONSTRAINT [' + @var0 + '];');
ALTER TABLE [Executions].[ScriptExecution] ALTER COLUMN [ProcessExecutionId] nvarchar(450) NOT NULL;");
            commandExecutor.ExecuteNonQuery(@"DECLARE @var1 sysname;
SELECT @var1 = [d].[name]
FROM [sys].[default_constraints] [d]
INNER JOIN [sys].[columns] [c] ON [d].[parent_column_id] = [c].[column_id] AND [d].[parent_object_id] = [c].[object_id]
WHERE ([d].[parent_object_id] = OBJECT_ID(N'[Executions].[CalamariExecution]') AND [c].[name] = N'ProcessExecutionId');
IF @var1 IS NOT NULL EXEC(N'ALTER TABLE [Executions].[CalamariExecution] DROP CONSTRAINT [' + @var1 + '];');
ALTER TABLE [Executions].[CalamariExecution] ALTER COLUMN [ProcessExecutionId] nvarchar(450) NOT NULL;");
            commandExecutor.ExecuteNonQuery(@"DECLARE @var2 sysname;
SELECT @var2 = [d].[name]
FROM [sys].[default_constraints] [d]
INNER JOIN [sys].[columns] [c] ON [d].[parent_column_id] = [c].[column_id] AND [d].[parent_object_id] = [c].[object_id]
WHERE ([d].[parent_object_id] = OBJECT_ID(N'[Executions].[AcquisitionTaskPlanExecution]') AND [c].[name] = N'ProcessExecutionId');
IF @var2 IS NOT NULL EXEC(N'ALTER TABLE [Executions].[AcquisitionTaskPlanExecution] DROP CONSTRAINT [' + @var2 + '];');
ALTER TABLE [Executions].[AcquisitionTaskPlanExecution] ALTER COLUMN [ProcessExecutionId] nvarchar(450) NOT NULL;");
            // The indexes come after the ALTERs. nvarchar(450) keeps each key within SQL Server's
            // 900-byte index key limit (450 two-byte characters).
            commandExecutor.ExecuteNonQuery("CREATE INDEX [IX_ScriptExecution_ProcessExecutionId] ON [Executions].[ScriptExecution] ([ProcessExecutionId]);");
            commandExecutor.ExecuteNonQuery("CREATE INDEX [IX_CalamariExecution_ProcessExecutionId] ON [Executions].[CalamariExecution] ([ProcessExecutionId]);");
            commandExecutor.ExecuteNonQuery("CREATE INDEX [IX_AcquisitionTaskPlanExecution_ProcessExecutionId] ON [Executions].[AcquisitionTaskPlanExecution] ([ProcessExecutionId]);");
        }
    }
}
