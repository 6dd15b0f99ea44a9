/*
 * Adds a nullable time column IsolationMutexTimeout to Executions.ScriptExecution; existing rows
 * read NULL, and export sets are not touched.
 */
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;

namespace Octopus.Upgraders.UpgradeScripts
{
    public class Script0538AddIsolationMutexTimeout : UpgradeScript
    {
        public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
        {
        }

        public override void UpgradeSql(IDbCommandExecutor commandExecutor, DbUp.Engine.Output.IUpgradeLog log)
        {
            commandExecutor.ExecuteNonQuery(@"ALTER TABLE [Executions].[ScriptExecution] ADD [IsolationMutexTimeout] time NULL;");
        }
    }
}
