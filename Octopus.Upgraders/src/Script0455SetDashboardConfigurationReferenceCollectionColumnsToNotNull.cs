/*
 * Replaces NULL IncludedTenantIds and IncludedTenantTags values in DashboardConfiguration with the
 * string '||', then makes both columns NOT NULL.
 */
using DbUp.Engine.Output;
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;

namespace Octopus.Upgraders.UpgradeScripts;

public class Script0455SetDashboardConfigurationReferenceCollectionColumnsToNotNull : UpgradeScript
{
    public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
    {
    }

    public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
    {
        // COALESCE leaves non-NULL values as they are and only fills NULLs.
        commandExecutor.ExecuteNonQuery("PRINT 'Normalization - DashboardConfiguration: Populating NULL IncludedTenantIds and IncludedTenantTags with default values'" + @"

UPDATE dashboardConfiguration SET
    [IncludedTenantIds] = COALESCE([IncludedTenantIds], '||'),
    [IncludedTenantTags] = COALESCE([IncludedTenantTags], '||')
FROM [dbo].[DashboardConfiguration] AS dashboardConfiguration"
        );

        // Must run after the update, because altering a column to NOT NULL fails while any row
        // still holds NULL.
        commandExecutor.ExecuteNonQuery(@"PRINT 'Normalization - DashboardConfiguration: Setting IncludedTenantIds and IncludedTenantTags to NOT NULL'

ALTER TABLE [dbo].[DashboardConfiguration] ALTER COLUMN [IncludedTenantIds] NVARCHAR(MAX) NOT NULL;
ALTER TABLE [dbo].[DashboardConfiguration] ALTER COLUMN [IncludedTenantTags] NVARCHAR(MAX) NOT NULL;"
        );
    }
}
