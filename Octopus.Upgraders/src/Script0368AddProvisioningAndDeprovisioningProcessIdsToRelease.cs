/*
 * Adds two NVARCHAR(150) runbook process Id columns to Release; the export set is left unchanged.
 */
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;

namespace Octopus.Upgraders.UpgradeScripts;

public class Script0368AddProvisioningAndDeprovisioningProcessIdsToRelease : UpgradeScript
{
    public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
    {
    }

    public override void UpgradeSql(IDbCommandExecutor commandExecutor, DbUp.Engine.Output.IUpgradeLog log)
    {
        // The columns are declared without NOT NULL, so existing release rows get NULL in both.
        commandExecutor.ExecuteNonQuery(@"
ALTER TABLE [Release] ADD 
    ProvisioningRunbookProcessId NVARCHAR (150),
    DeprovisioningRunbookProcessId NVARCHAR (150);
");
    }
}
