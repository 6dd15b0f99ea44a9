/*
 * Makes ProcessExecutions.ServerTaskId a required nvarchar(50) column and adds an index on it.
 */
using DbUp.Engine.Output;
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;

namespace Octopus.Upgraders.UpgradeScripts
{
    public class Script0585ProcessExecutionServerTaskIdIndex : UpgradeScript
    {
        public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
        {
        }
        
        public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
        {
            // Looks up any default constraint on ServerTaskId by name in the system catalog and
            // drops it through dynamic SQL. SQL Server will not alter a column while a default
            // constraint is bound to it.
            commandExecutor.ExecuteNonQuery(@"
DECLARE @var0 sysname;
SELECT @var0 = [d].[name]
FROM [sys].[default_constraints] [d]
INNER JOIN [sys].[columns] [c] ON [d].[parent_column_id] = [c].[column_id] AND [d].[parent_object_id] = [c].[object_id]
WHERE ([d].[parent_object_id] = OBJECT_ID(N'[Executions].[ProcessExecutions]') AND [c].[name] = N'ServerTaskId');
IF @var0 IS NOT NULL EXEC(N'ALTER TABLE [Executions].[ProcessExecutions] DROP CONSTRAINT [' + @var0 + '];');
ALTER TABLE [Executions].[ProcessExecutions] ALTER COLUMN [ServerTaskId] nvarchar(50) NOT NULL;
            ");

            // The index is created in its own statement after the column change, so it is built on
            // the new nvarchar(50) definition.
            commandExecutor.ExecuteNonQuery(@"CREATE INDEX [IX_ServerTaskId] ON [Executions].[ProcessExecutions] ([ServerTaskId]);");
        }
    }
}
