/*
 * Replaces the FeatureToggle-to-Project foreign key with one declared ON DELETE CASCADE, so
 * deleting a project also deletes its feature toggles. The constraint is dropped and re-added
 * under the same name in one batch.
 */
using DbUp.Engine.Output;
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;

namespace Octopus.Upgraders.UpgradeScripts;

public class Script0503CascadeDeleteFeatureToggles : UpgradeScript
{
    public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
    {
    }

    public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
    {
        commandExecutor.ExecuteNonQuery("ALTER TABLE [dbo].[FeatureToggle] DROP CONSTRAINT [FK_FeatureToggle_Project]\nALTER TABLE [dbo].[FeatureToggle] ADD CONSTRAINT [FK_FeatureToggle_Project] FOREIGN KEY ([ProjectId]) REFERENCES [dbo].[Project] ([Id]) ON DELETE CASCADE");
    }
}
