/*
 * Drops FirstActionId from StepExecutionBase and adds a required LastModified column to
 * DeploymentExecutions; export sets are not changed.
 */
using DbUp.Engine.Output;
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;

namespace Octopus.Upgraders.UpgradeScripts
{
    public class Script0472AddDeploymentExecutionLastModified : UpgradeScript
    {
        public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
        {
        }

        public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
        {
            // Any default constraint on FirstActionId is found and dropped first, because SQL
            // Server will not drop the column while one is bound to it.
            commandExecutor.ExecuteNonQuery("DECLARE @var0 sysname;\nSELECT @var0 = [d].[name]\nFROM [sys].[default_constraints] [d]\nINNER JOIN [sys].[columns] [c] ON [d].[parent_column_id] = [c].[column_id] AND [d].[parent_object_id] = [c].[object_id]\nWHERE ([d].[parent_object_id] = OBJECT_ID(N'[Executions].[StepExecutionBase]') AND [c].[name] = N'FirstActionId');\nIF @var0 IS NOT NULL EXEC(N'ALTER TABLE [Executions].[StepExecutionBase] DROP CONSTRAINT [' + @var0 + '];');\nALTER TABLE [Executions].[StepExecutionBase] DROP COLUMN [FirstActionId];");
            // The named default lets a NOT NULL column be added to a table that already has rows:
            // each existing row gets 0001-01-01 with a +00:00 offset.
            commandExecutor.ExecuteNonQuery("ALTER TABLE [Executions].[DeploymentExecutions] ADD [LastModified] datetimeoffset NOT NULL CONSTRAINT DF_DeploymentExecutions_LastModified DEFAULT '0001-01-01T00:00:00.0000000+00:00';");
        }
    }
}
