/*
 * Adds a required IsPaused bit column to process executions. The named default of 0 fills existing
 * rows, so the ALTER succeeds on a table that already has data.
 */
using DbUp.Engine.Output;
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;

namespace Octopus.Upgraders.UpgradeScripts
{
    public class Script0582AddProcessExecutionIsPaused : UpgradeScript
    {
        public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
        {
        }
        public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
        {
            commandExecutor.ExecuteNonQuery("ALTER TABLE [Executions].[ProcessExecutions] ADD [IsPaused] bit NOT NULL CONSTRAINT DF_ProcessExecutions_IsPaused DEFAULT CAST(0 AS bit);");
        }
    }
}
