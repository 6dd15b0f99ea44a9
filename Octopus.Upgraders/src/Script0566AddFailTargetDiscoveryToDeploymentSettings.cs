/*
 * Sets FailTargetDiscovery to false in the JSON of every DeploymentSettings and Runbook row,
 * overwriting any existing value; export sets are left unchanged.
 */
using DbUp.Engine.Output;
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;

namespace Octopus.Upgraders.UpgradeScripts;

public class Script0566AddFailTargetDiscoveryToDeploymentSettings : UpgradeScript
{
    public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
    {
    }

    public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
    {
        // CAST to bit makes JSON_MODIFY write a JSON false rather than the number 0.
        commandExecutor.ExecuteNonQuery(@"UPDATE [dbo].[DeploymentSettings] SET [JSON] = JSON_MODIFY([JSON], '$.FailTargetDiscovery', CAST(0 as bit))");
        commandExecutor.ExecuteNonQuery(@"UPDATE [dbo].[Runbook] SET [JSON] = JSON_MODIFY([JSON], '$.FailTargetDiscovery', CAST(0 as bit))");
    }
}
