/*
 * Reshapes the guidance interruption execution tables. It drops
 * IsInterruptionOutcomeRetryExecution from BaseGuidanceInterruptionExecution, then adds nullable
 * nvarchar(max) columns Outcome, Result and CreatedInterruptionId to three tables. Each change
 * runs as its own command, and the export set is untouched.
 */
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;

namespace Octopus.Upgraders.UpgradeScripts
{
    public class Script0625ImplementGuidanceExecutionsLogic : UpgradeScript
    {
        public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
        {
        }

        public override void UpgradeSql(IDbCommandExecutor commandExecutor, DbUp.Engine.Output.IUpgradeLog log)
        {
            // SQL Server will not drop a column that still has a default constraint. This batch
            // therefore looks up the constraint's generated name in the catalog and drops it with
            // dynamic SQL first. When no default exists, @var0 stays NULL and only the column drop
            // runs.
            commandExecutor.ExecuteNonQuery("""
                DECLARE @var0 sysname;
                SELECT @var0 = [d].[name]
                FROM [sys].[default_constraints] [d]
                INNER JOIN [sys].[columns] [c] ON [d].[parent_column_id] = [c].[column_id] AND [d].[parent_object_id] = [c].[object_id]
                WHERE ([d].[parent_object_id] = OBJECT_ID(N'[Executions].[BaseGuidanceInterruptionExecution]') AND [c].[name] = N'IsInterruptionOutcomeRetryExecution');
                IF @var0 IS NOT NULL EXEC(N'ALTER TABLE [Executions].[BaseGuidanceInterruptionExecution] DROP CONSTRAINT [' + @var0 + '];');
                ALTER TABLE [Executions].[BaseGuidanceInterruptionExecution] DROP COLUMN [IsInterruptionOutcomeRetryExecution];
                """);

            // The new columns are nullable, so existing rows need no value and no default.
            commandExecutor.ExecuteNonQuery("""
                ALTER TABLE [Executions].[BaseWaitForGuidanceInterruptionExecution] ADD [Outcome] nvarchar(max) NULL;
                """);

            commandExecutor.ExecuteNonQuery("""
                ALTER TABLE [Executions].[BaseGuidanceInterruptionExecution] ADD [Result] nvarchar(max) NULL;
                """);

            commandExecutor.ExecuteNonQuery("""
                ALTER TABLE [Executions].[BaseGuidanceInterruptionCreationExecution] ADD [CreatedInterruptionId] nvarchar(max) NULL;
                """);
        }
    }
}
