/*
 * Empties NSB.SubscriptionRouting with an unconditional DELETE; the table itself remains and
 * export sets are not changed.
 */
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;
using DbUp.Engine.Output;

namespace Octopus.Upgraders.UpgradeScripts;

public class Script0421RepopulateNsbSubscriptionRoutingTable : UpgradeScript
{
    public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
    {
    }

    public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
    {
        commandExecutor.ExecuteNonQuery("DELETE FROM NSB.SubscriptionRouting");
    }
}
