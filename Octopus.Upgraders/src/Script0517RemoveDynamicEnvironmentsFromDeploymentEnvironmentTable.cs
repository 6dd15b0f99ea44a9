/*
 * Deletes every DeploymentEnvironment row whose Type is 'Dynamic', leaving all other environments
 * and the export set unchanged.
 */
using Octopus.Upgraders.ExportSet;

namespace Octopus.Upgraders.UpgradeScripts;

public class Script0517RemoveDynamicEnvironmentsFromDeploymentEnvironmentTable : UpgradeScript
{
    public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context) { }

    public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
    {
        commandExecutor.ExecuteNonQuery("DELETE [dbo].[DeploymentEnvironment] where [Type] = 'Dynamic'");
    }
}
