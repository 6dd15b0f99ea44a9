/*
 * Adds a required DefaultIsEnabled bit column to dbo.FeatureToggle. The named default of 0 fills
 * existing rows with false, which adding a NOT NULL column to a populated table needs.
 */
using DbUp.Engine.Output;
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;

namespace Octopus.Upgraders.UpgradeScripts;

public class Script0524AddDefaultIsEnabledColumnToFeatureToggleTable : UpgradeScript
{
    public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
    {
        // There is no exportable data for feature toggles
    }

    public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
    {
        commandExecutor.ExecuteNonQuery("""
                                        ALTER TABLE [dbo].[FeatureToggle] 
                                        ADD [DefaultIsEnabled] BIT CONSTRAINT [DF_FeatureToggle_DefaultIsEnabled] DEFAULT 0 NOT NULL 
                                        """
        );
    }
}
