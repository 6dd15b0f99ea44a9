/*
 * Changes StepExecutionBase.ProcessExecutionId to a nullable nvarchar(450) and leaves export sets
 * unchanged. The foreign key to ProcessExecutions is dropped first, because SQL Server will not
 * alter a column that a constraint depends on. Any default constraint on the column is dropped
 * next, then the column is altered. The foreign key is then recreated under the same name, which
 * Script0546 later drops by that name.
 */
using Octopus.Core.Initialization;
using DbUp.Engine.Output;
using Octopus.Upgraders.ExportSet;
using Octopus.Upgraders;

namespace Octopus.Upgraders.UpgradeScripts
{
    public class Script0545RemovingProcessExecutionFromSteps : UpgradeScript
    {
        public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
        {
        }

        public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
        {
            commandExecutor.ExecuteNonQuery(
                @"ALTER TABLE [Executions].[StepExecutionBase] DROP CONSTRAINT [FK_StepExecutionBase_ProcessExecutions_ProcessExecutionId];");
            // Same default-constraint lookup as in Script0544, applied to ProcessExecutionId
            // before its ALTER COLUMN.
            commandExecutor.ExecuteNonQuery(
                @"DECLARE @var0 sysname;
SELECT @var0 = [d].[name]
FROM [sys].[default_constraints] [d]
INNER JOIN [sys].[columns] [c] ON [d].[parent_column_id] = [c].[column_id] AND [d].[parent_object_id] = [c].[object_id]
WHERE ([d].[parent_object_id] = OBJECT_ID(N'[Executions].[StepExecutionBase]') AND [c].[name] = N'ProcessExecutionId');
IF @var0 IS NOT NULL EXEC(N'ALTER TABLE [Executions].[StepExecutionBase] DROP CONSTRAINT [' + @var0 + '];');
ALTER TABLE [Executions].[StepExecutionBase] ALTER COLUMN [ProcessExecutionId] nvarchar(450) NULL;");
            // Recreated under the original name. The referenced ProcessExecutions.Id must have a
            // type compatible with nvarchar(450), or this statement fails.
            commandExecutor.ExecuteNonQuery(
                @"ALTER TABLE [Executions].[StepExecutionBase] ADD CONSTRAINT [FK_StepExecutionBase_ProcessExecutions_ProcessExecutionId] FOREIGN KEY ([ProcessExecutionId]) REFERENCES [Executions].[ProcessExecutions] ([Id]);");
        }
    }
}
