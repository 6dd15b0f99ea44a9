/*
 * Adds nullable ProvisioningRunbookId and DeprovisioningRunbookId columns to the Channel table in
 * one batch. Existing channels get NULL for both columns, and export sets are left unchanged.
 */
using DbUp.Engine.Output;
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;

namespace Octopus.Upgraders.UpgradeScripts;

public class Script0518AddProvisioningRunbooksToChannel : UpgradeScript
{
    public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
    {
    }

    public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
    {
        commandExecutor.ExecuteNonQuery("""
                                        ALTER TABLE Channel ADD ProvisioningRunbookId nvarchar(50) NULL;
                                        ALTER TABLE Channel ADD DeprovisioningRunbookId nvarchar(50) NULL;
                                        """);
    }
}
