/*
 * Leaves export sets untouched and, on SQL Server, runs one statement that removes the JSON column
 * of OctopusServerInstallationHistory.
 */
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;
using DbUp.Engine.Output;

namespace Octopus.Upgraders.UpgradeScripts
{
    /// <summary>
    /// Drops the JSON column outright; no values are copied from it first.
    /// </summary>
    public class Script0446NormalizeOctopusServerInstallationHistoryTable : UpgradeScript
    {
        /// <summary>
        /// Export sets need no change for this step.
        /// </summary>
        public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
        {
        }

        public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
        {
            // PRINT only emits a progress message, and the ALTER that follows makes the schema
            // change.
            commandExecutor.ExecuteNonQuery(@"PRINT 'Normalization - OctopusServerInstallationHistory: Drop JSON column'

ALTER TABLE [dbo].[OctopusServerInstallationHistory] DROP COLUMN [JSON];");
        }
    }
}
