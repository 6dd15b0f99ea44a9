/*
 * Drops the DeploymentHistoryNew table and all its data if the table is present. Export sets are
 * not changed.
 */
using DbUp.Engine.Output;
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;

namespace Octopus.Upgraders.UpgradeScripts;

public class Script0390RemoveDeploymentHistoryNewTable : UpgradeScript
{
    public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
    {
    }

    public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
    {
        // IF EXISTS turns this into a no-op on databases that lack the table.
        commandExecutor.ExecuteNonQuery(@"DROP TABLE IF EXISTS [dbo].[DeploymentHistoryNew]");
    }
}
