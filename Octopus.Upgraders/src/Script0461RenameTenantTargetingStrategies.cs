/*
 * Renames two stored TenantTargetingStrategy values in dbo.Toggle: All becomes AllTenants and
 * PercentageOfTenants becomes SpecificTenants. Rows with any other value are left alone, and a
 * second run changes nothing because the old values no longer match.
 */
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;

namespace Octopus.Upgraders.UpgradeScripts;

public class Script0461RenameTenantTargetingStrategies : UpgradeScript
{
    public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
    {
    }

    public override void UpgradeSql(IDbCommandExecutor commandExecutor, DbUp.Engine.Output.IUpgradeLog log)
    {
        commandExecutor.ExecuteNonQuery("UPDATE [dbo].[Toggle] SET [TenantTargetingStrategy] = 'AllTenants' WHERE [TenantTargetingStrategy] = 'All'");
        commandExecutor.ExecuteNonQuery("UPDATE [dbo].[Toggle] SET [TenantTargetingStrategy] = 'SpecificTenants' WHERE [TenantTargetingStrategy] = 'PercentageOfTenants'");
    }
}
