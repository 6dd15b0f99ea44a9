/*
 * Drops the ProvisioningRunbookProcessId and DeprovisioningRunbookProcessId columns from Release,
 * one statement each. Neither drop has an IF EXISTS guard, and a constraint still attached to
 * either column would make that drop fail.
 */
using DbUp.Engine.Output;
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;

namespace Octopus.Upgraders.UpgradeScripts;

public class Script0509RemoveProvisioningAndDeprovisioningRunbookColumnsFromRelease : UpgradeScript
{
    public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
    { }

    public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
    {
        commandExecutor.ExecuteNonQuery(@"ALTER TABLE [dbo].[Release] DROP COLUMN [ProvisioningRunbookProcessId]");
        commandExecutor.ExecuteNonQuery(@"ALTER TABLE [dbo].[Release] DROP COLUMN [DeprovisioningRunbookProcessId]");
    }
}
