/*
 * Drops the Release_WithDeploymentProcess view; IF EXISTS lets the statement succeed when the view
 * has already been removed.
 */
using Octopus.Upgraders.ExportSet;

namespace Octopus.Upgraders.UpgradeScripts;

public class Script0517DropReleaseWithDeploymentProcessView : UpgradeScript
{
    public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context) { }

    public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
    {
        commandExecutor.ExecuteNonQuery("DROP VIEW IF EXISTS [dbo].[Release_WithDeploymentProcess];");
    }
}
