/*
 * Empties the EventRetentionRun table and leaves the table itself in place. Export sets are not
 * changed.
 */
using DbUp.Engine.Output;
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;

namespace Octopus.Upgraders.UpgradeScripts
{
    class Script0385RemoveAllEventRetentionRuns : UpgradeScript
    {
        public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
        {
        }

        public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
        {
            // There is no WHERE clause, so every row is removed whatever its state.
            commandExecutor.ExecuteNonQuery(@"DELETE FROM dbo.[EventRetentionRun]");
        }
    }
}
