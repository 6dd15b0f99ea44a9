/*
 * Adds a nullable Worker text column to Executions.ScriptExecution and
 * Executions.CalamariExecution in the SQL upgrade; the export-set step is empty.
 */
using DbUp.Engine.Output;
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;

namespace Octopus.Upgraders.UpgradeScripts
{
    public class Script0468UseModelingWorkerInExecutionsV2 : UpgradeScript
    {
        public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
        {
        }

        public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
        {
            // Nullable, so existing rows need no default and keep NULL until a value is written.
            commandExecutor.ExecuteNonQuery("ALTER TABLE [Executions].[ScriptExecution] ADD [Worker] nvarchar(max) NULL;");
            commandExecutor.ExecuteNonQuery("ALTER TABLE [Executions].[CalamariExecution] ADD [Worker] nvarchar(max) NULL;");
        }
    }
}
