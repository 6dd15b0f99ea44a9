/*
 * Moves ExternalInterruptionId from BaseGuidanceInterruptionCreationExecution to
 * BaseGuidanceInterruptionExecution, and adds a ShouldWait flag. Values from the dropped column
 * are not copied. Existing rows get an empty string and false from the new named defaults.
 */
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;

namespace Octopus.Upgraders.UpgradeScripts
{
    public class Script0628ImplementGuidanceV2 : UpgradeScript
    {
        public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
        {
        }

        public override void UpgradeSql(IDbCommandExecutor commandExecutor, DbUp.Engine.Output.IUpgradeLog log)
        {
            // Uses the same catalog lookup to drop any default constraint before the column.
            // Without it, the DROP COLUMN fails when a default is bound.
            commandExecutor.ExecuteNonQuery("""
                DECLARE @var0 sysname;
                SELECT @var0 = [d].[name]
                FROM [sys].[default_constraints] [d]
                INNER JOIN [sys].[columns] [c] ON [d].[parent_column_id] = [c].[column_id] AND [d].[parent_object_id] = [c].[object_id]
                WHERE ([d].[parent_object_id] = OBJECT_ID(N'[Executions].[BaseGuidanceInterruptionCreationExecution]') AND [c].[name] = N'ExternalInterruptionId');
                IF @var0 IS NOT NULL EXEC(N'ALTER TABLE [Executions].[BaseGuidanceInterruptionCreationExecution] DROP CONSTRAINT [' + @var0 + '];');
                ALTER TABLE [Executions].[BaseGuidanceInterruptionCreationExecution] DROP COLUMN [ExternalInterruptionId];
                """);

            // A NOT NULL column can only be added to a table that already has rows if a default
            // fills them, here N''. Naming the constraint lets later scripts drop it by name.
            commandExecutor.ExecuteNonQuery("ALTER TABLE [Executions].[BaseGuidanceInterruptionExecution] ADD [ExternalInterruptionId] nvarchar(max) NOT NULL CONSTRAINT DF_BaseGuidanceInterruptionExecution_ExternalInterruptionId DEFAULT N'';");

            // Existing creation executions get ShouldWait = 0 (false).
            commandExecutor.ExecuteNonQuery("ALTER TABLE [Executions].[BaseGuidanceInterruptionCreationExecution] ADD [ShouldWait] bit NOT NULL CONSTRAINT DF_BaseGuidanceInterruptionCreationExecution_ShouldWait DEFAULT CAST(0 AS bit);");
        }
    }
}
