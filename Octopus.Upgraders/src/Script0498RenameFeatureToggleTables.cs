/*
 * Renames the feature toggle tables, their FeatureId columns, and their primary and foreign key
 * constraints with one batch of sp_rename calls. Feature becomes FeatureToggle and Toggle becomes
 * FeatureToggleEnvironment. ToggleSegment, ToggleTenant and ExcludedToggleTenant gain a Feature
 * prefix, and FeatureId becomes FeatureToggleId.
 */
using DbUp.Engine.Output;
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;

namespace Octopus.Upgraders.UpgradeScripts;

public class Script0498RenameFeatureToggleTables : UpgradeScript
{
    /// <summary>
    /// Within each group the table is renamed first, and the column rename then uses the new table
    /// name, for example 'dbo.FeatureToggleEnvironment.FeatureId'. Reversing that order would point
    /// sp_rename at a table name that doesn't exist yet. Constraints are addressed by schema and
    /// constraint name alone, so they resolve whatever their table is currently called. Foreign
    /// keys keep working across renames because SQL Server tracks them by object id.
    /// </summary>
    const string UpdateSchema = """
-- Rename the Feature table to FeatureToggle
exec sp_rename 'dbo.Feature', 'FeatureToggle'; 
exec sp_rename 'dbo.PK_Feature_Id', 'PK_FeatureToggle'; 
exec sp_rename 'dbo.FK_Feature_Project', 'FK_FeatureToggle_Project'; 
exec sp_rename 'dbo.FK_Feature_Space', 'FK_FeatureToggle_Space'; 

-- Rename the Toggle table to FeatureToggleEnvironment
exec sp_rename 'dbo.Toggle', 'FeatureToggleEnvironment'; 
exec sp_rename 'dbo.FeatureToggleEnvironment.FeatureId', 'FeatureToggleId'; 
exec sp_rename 'dbo.PK_Toggle', 'PK_FeatureToggleEnvironment'; 
exec sp_rename 'dbo.FK_Toggle_DeploymentEnvironment', 'FK_FeatureToggleEnvironment_DeploymentEnvironment'; 
exec sp_rename 'dbo.FK_Toggle_Feature', 'FK_FeatureToggleEnvironment_FeatureToggle'; 

-- Rename the ToggleSegment table to FeatureToggleSegment
exec sp_rename 'dbo.ToggleSegment', 'FeatureToggleSegment'; 
exec sp_rename 'dbo.FeatureToggleSegment.FeatureId', 'FeatureToggleId'; 
exec sp_rename 'dbo.PK_ToggleSegment', 'PK_FeatureToggleSegment'; 
exec sp_rename 'dbo.FK_ToggleSegment_Toggle', 'FK_FeatureToggleSegment_FeatureToggleEnvironment'; 

-- Rename the ToggleTenant table to FeatureToggleTenant
exec sp_rename 'dbo.ToggleTenant', 'FeatureToggleTenant'; 
exec sp_rename 'dbo.FeatureToggleTenant.FeatureId', 'FeatureToggleId'; 
exec sp_rename 'dbo.PK_ToggleTenant', 'PK_FeatureToggleTenant'; 
exec sp_rename 'dbo.FK_ToggleTenant_Tenant', 'FK_FeatureToggleTenant_Tenant'; 
exec sp_rename 'dbo.FK_ToggleTenant_Toggle', 'FK_FeatureToggleTenant_FeatureToggleEnvironment'; 

-- Rename the ExcludedToggleTenant table to ExcludedFeatureToggleTenant 
exec sp_rename 'dbo.ExcludedToggleTenant', 'ExcludedFeatureToggleTenant'; 
exec sp_rename 'dbo.ExcludedFeatureToggleTenant.FeatureId', 'FeatureToggleId'; 
exec sp_rename 'dbo.FK_ExcludedToggleTenant_Tenant', 'FK_ExcludedFeatureToggleTenant_Tenant'; 
exec sp_rename 'dbo.FK_ExcludedToggleTenant_Toggle', 'FK_ExcludedFeatureToggleTenant_Environment'; 
""";

    public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
    {
        // All renames go to the server as a single command, in the order written.
        commandExecutor.ExecuteNonQuery(UpdateSchema);
    }

    public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
    {
    }
}
