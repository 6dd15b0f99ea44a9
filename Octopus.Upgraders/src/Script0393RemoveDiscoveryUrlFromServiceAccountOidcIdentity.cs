/*
 * Removes the DiscoveryUrl column that Script0386 created on ServiceAccountOidcIdentity. Export
 * sets are not changed.
 */
using DbUp.Engine.Output;
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;

namespace Octopus.Upgraders.UpgradeScripts;

public class Script0393RemoveDiscoveryUrlFromServiceAccountOidcIdentity : UpgradeScript
{
    public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context) { }

    public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
    {
        // Any values stored in the column are discarded. Without IF EXISTS, the column must be
        // present when this statement runs.
        commandExecutor.ExecuteNonQuery("ALTER TABLE [dbo].[ServiceAccountOidcIdentity] DROP COLUMN [DiscoveryUrl]");
    }
}
