using DbUp.Engine.Output;
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;

namespace Octopus.Upgraders.UpgradeScripts
{
    public class Script0727RemoveFeatureToggleStrategyColumns : UpgradeScript
    {
        public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
        {
            return; // no export set upgrades required
        }

        /// <summary>
        /// The two updates must run in this order. Targeted SpecificTenants rows have to get 0
        /// before the catch-all update sets every remaining NULL to 100.
        /// </summary>
        public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
        {
            // If we have a targeting strategy, but no rollout percentage, set the rollout percentage to 0. This is to preserve the original behaviour.
            commandExecutor.ExecuteNonQuery(@"UPDATE [dbo].[FeatureToggleEnvironment]
SET [RolloutPercentage] = 0
WHERE [ToggleStrategy] = 'Targeted'
  AND [TenantTargetingStrategy] = 'SpecificTenants'
  AND [RolloutPercentage] IS NULL;");

            // If no rollout percentage, set it to 100. This replicates the previous behaviour of simple boolean flags.
            commandExecutor.ExecuteNonQuery(@"UPDATE [dbo].[FeatureToggleEnvironment]
SET [RolloutPercentage] = 100
WHERE [RolloutPercentage] IS NULL;");

            // Now that we've set all values to non-null, change the column to not null.
            commandExecutor.ExecuteNonQuery(@"ALTER TABLE [dbo].[FeatureToggleEnvironment]
ALTER COLUMN [RolloutPercentage] [int] NOT NULL;");

            // Remove the redundant strategy columns.
            commandExecutor.ExecuteNonQuery(@"ALTER TABLE [dbo].[FeatureToggleEnvironment]
DROP COLUMN [ToggleStrategy];");
            
            // Both strategy columns are read only by the first update, so they can be dropped only
            // once the updates are done.
            commandExecutor.ExecuteNonQuery(@"ALTER TABLE [dbo].[FeatureToggleEnvironment]
DROP COLUMN [TenantTargetingStrategy];");
        }
    }
}
