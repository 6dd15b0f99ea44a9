/*
 * Renames ScriptExecution's exitCode column to ExitCode with sp_rename, changing only the case of
 * the column name while its type and data stay as they are.
 */
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;
using DbUp.Engine.Output;

namespace Octopus.Upgraders.UpgradeScripts
{
    public class Script0442ScriptExecutionExitCodeAsPublicProperty : UpgradeScript
    {
        public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
        {
        }

        public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
        {
            commandExecutor.ExecuteNonQuery(@"EXEC sp_rename N'[dbo].[ScriptExecution].[exitCode]', N'ExitCode', N'COLUMN';");
        }
    }
}
