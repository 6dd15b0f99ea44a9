/*
 * Writes DeploymentCountByWeekEndpointLegacyMode as JSON false into the 'deprecations'
 * Configuration row, creating the key when missing; export sets are left as they are.
 */
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;
using DbUp.Engine.Output;

namespace Octopus.Upgraders.UpgradeScripts;

public class Script0424SoftDeleteDeploymentCountByWeek : UpgradeScript
{
    public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
    {
        commandExecutor.ExecuteNonQuery(@"UPDATE [dbo].[Configuration]
SET [JSON] = JSON_MODIFY([JSON], '$.DeploymentCountByWeekEndpointLegacyMode', CAST(0 as bit))
WHERE Id = 'deprecations'");
    }

    public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
    {
    }
}
