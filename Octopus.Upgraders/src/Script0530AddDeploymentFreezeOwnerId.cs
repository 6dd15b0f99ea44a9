/*
 * Adds a nullable nvarchar(50) OwnerId column to the DeploymentFreeze table, and leaves the export
 * set unchanged.
 */
using DbUp.Engine.Output;
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;
using Octopus.Versioning;

namespace Octopus.Upgraders.UpgradeScripts
{
    public class Script0530AddDeploymentFreezeOwnerId : UpgradeScript
    {
        public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
        {
        }

        public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
        {
            // Because the column is nullable, existing freezes get NULL without a default.
            commandExecutor.ExecuteNonQuery(@"ALTER TABLE [dbo].[DeploymentFreeze] ADD [OwnerId] [nvarchar](50) NULL;");
        }
    }
}
