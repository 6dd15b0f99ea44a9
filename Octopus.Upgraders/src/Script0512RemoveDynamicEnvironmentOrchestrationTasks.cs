/*
 * Drops the three dynamic environment provisioning and deprovisioning task tables in turn. Without
 * IF EXISTS, each statement fails if its table is already gone.
 */
using Octopus.Upgraders.ExportSet;

namespace Octopus.Upgraders.UpgradeScripts;

public class Script0512RemoveDynamicEnvironmentOrchestrationTasks : UpgradeScript
{
    public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context) { }
    public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
    {
        commandExecutor.ExecuteNonQuery("DROP TABLE [dbo].[DeprovisionDynamicEnvironmentForProjectTask]");
        commandExecutor.ExecuteNonQuery("DROP TABLE [dbo].[DeprovisionDynamicEnvironmentTask]");
        commandExecutor.ExecuteNonQuery("DROP TABLE [dbo].[ProvisionDynamicEnvironmentTask]");
    }
}
