/*
 * Removes every row from NSB.SubscriptionRouting, with no filter, and leaves the table's schema
 * and the export sets unchanged.
 */
using DbUp.Engine.Output;
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;

namespace Octopus.Upgraders.UpgradeScripts;

public class Script0520RepopulateNsbSubscriptionRoutingTable : UpgradeScript
{
    public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
    {
    }

    public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
    {
        commandExecutor.ExecuteNonQuery("DELETE FROM NSB.SubscriptionRouting");
    }
}
