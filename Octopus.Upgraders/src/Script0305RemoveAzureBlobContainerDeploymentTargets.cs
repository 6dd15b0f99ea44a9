/*
 * Deletes Machine rows whose DeploymentTargetType is azure-blob-container-target. The export set
 * is left unchanged.
 */
using DbUp.Engine.Output;
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;

namespace Octopus.Upgraders.UpgradeScripts;

class Script0305RemoveAzureBlobContainerDeploymentTargets : UpgradeScript
{
    public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
    {
    }

    public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
    {
        // This is a whole-row delete. Machines of other target types are untouched.
        commandExecutor.ExecuteNonQuery(@"DELETE FROM [dbo].[Machine] WHERE DeploymentTargetType = 'azure-blob-container-target'");
    }
}
