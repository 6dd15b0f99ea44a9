/*
 * Drops the FK_FeatureToggle_Space foreign key from dbo.FeatureToggle, so its rows are no longer
 * checked against Space, and leaves export sets unchanged.
 */
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;
using DbUp.Engine.Output;
using Octopus.Upgraders;

namespace Octopus.Upgraders.UpgradeScripts
{
    public class Script0543DropFeatureToggleSpaceIdForeignKey : UpgradeScript
    {
        public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
        {
        }

        public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
        {
            // The constraint is named directly, so the statement fails if it is already gone.
            commandExecutor.ExecuteNonQuery("ALTER TABLE [dbo].[FeatureToggle] DROP CONSTRAINT [FK_FeatureToggle_Space]");
        }
    }
}
