/*
 * Sets RunRetentionPolicy.Unit to 'Items' in the JSON of Runbook rows; the export set step does
 * nothing.
 */
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;

namespace Octopus.Upgraders.UpgradeScripts
{
    public class Script0490AddRetentionUnitToRunbook : UpgradeScript
    {
        public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context) { }

        /// <summary>
        /// The UPDATE has no WHERE clause, so every Runbook row is rewritten, and any Unit value
        /// already present is replaced with 'Items'.
        /// </summary>
        public override void UpgradeSql(IDbCommandExecutor commandExecutor, DbUp.Engine.Output.IUpgradeLog log) =>
            commandExecutor.ExecuteNonQuery(@"UPDATE Runbook SET JSON=JSON_MODIFY(JSON,'$.RunRetentionPolicy.Unit','Items')");
    }
}
