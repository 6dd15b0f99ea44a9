/*
 * Makes StepExecutionBase.ProcessExecutionId required and adds a required ExecutionMetrics binary
 * column to ProcessExecutions. The named default, an empty byte string, fills existing rows.
 */
using DbUp.Engine.Output;
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;

namespace Octopus.Upgraders.UpgradeScripts
{
    public class Script0588AddingExecutionMetrics : UpgradeScript
    {
        public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
        {
        }

        public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
        {
            // The ProcessExecutionId index is dropped first because SQL Server cannot alter an
            // indexed column, and any default constraint on the column is found in the catalog and
            // dropped for the same reason. NULLs are then set to an empty string so the NOT NULL
            // change succeeds. Finally, a default of empty string and the index are put back.
            commandExecutor.ExecuteNonQuery(@"
DROP INDEX [IX_StepExecutionBase_ProcessExecutionId] ON [Executions].[StepExecutionBase];
DECLARE @var0 sysname;
SELECT @var0 = [d].[name]
FROM [sys].[default_constraints] [d]
INNER JOIN [sys].[columns] [c] ON [d].[parent_column_id] = [c].[column_id] AND [d].[parent_object_id] = [c].[object_id]
WHERE ([d].[parent_object_id] = OBJECT_ID(N'[Executions].[StepExecutionBase]') AND [c].[name] = N'ProcessExecutionId');
IF @var0 IS NOT NULL EXEC(N'ALTER TABLE [Executions].[StepExecutionBase] DROP CONSTRAINT [' + @var0 + '];');
UPDATE [Executions].[StepExecutionBase] SET [ProcessExecutionId] = N'' WHERE [ProcessExecutionId] IS NULL;
ALTER TABLE [Executions].[StepExecutionBase] ALTER COLUMN [ProcessExecutionId] nvarchar(450) NOT NULL;
ALTER TABLE [Executions].[StepExecutionBase] ADD CONSTRAINT DF_StepExecutionBase_ProcessExecutionId DEFAULT N'' FOR [ProcessExecutionId];
CREATE INDEX [IX_StepExecutionBase_ProcessExecutionId] ON [Executions].[StepExecutionBase] ([ProcessExecutionId]);
");
            commandExecutor.ExecuteNonQuery(@"ALTER TABLE [Executions].[ProcessExecutions] ADD [ExecutionMetrics] varbinary(max) NOT NULL CONSTRAINT DF_ProcessExecutions_ExecutionMetrics DEFAULT 0x;");
        }
    }
}
