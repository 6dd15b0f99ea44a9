/*
 * Redefines the foreign key from FeatureToggleEnvironment to DeploymentEnvironment with ON DELETE
 * CASCADE. After this, deleting an environment also deletes its feature toggle environment rows.
 */
using DbUp.Engine.Output;
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;

namespace Octopus.Upgraders.UpgradeScripts
{
    [UpgradeScript]
    public class Script0571CascadeDeleteFeatureToggleEnvironments : UpgradeScript
    {
        /// <summary>
        /// The constraint is dropped before it is re-added under the same name, because two
        /// constraints cannot share a name. Both statements go to the server as one batch.
        /// </summary>
        const string Update = @"ALTER TABLE [dbo].[FeatureToggleEnvironment]
DROP CONSTRAINT FK_FeatureToggleEnvironment_DeploymentEnvironment;

ALTER TABLE [dbo].[FeatureToggleEnvironment]
ADD CONSTRAINT FK_FeatureToggleEnvironment_DeploymentEnvironment
FOREIGN KEY (DeploymentEnvironmentID) REFERENCES dbo.DeploymentEnvironment(Id)
ON DELETE CASCADE;";

        public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
        {
            commandExecutor.ExecuteNonQuery(Update);
        }

        public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
        {
            // We don't need to migrate the exported data
        }
    }
}
