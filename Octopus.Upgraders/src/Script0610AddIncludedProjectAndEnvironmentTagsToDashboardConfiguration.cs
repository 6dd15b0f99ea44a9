/*
 * Adds two required tag columns to DashboardConfiguration by adding them as nullable, filling
 * every row and then making them NOT NULL.
 */
using DbUp.Engine;
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;

namespace Octopus.Upgraders.UpgradeScripts;

public class Script0610AddIncludedProjectAndEnvironmentTagsToDashboardConfiguration : UpgradeScript
{
    public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
    {
        
    }

    public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
    {
        // The columns start nullable so the ADD succeeds on a table that already has rows.
        commandExecutor.ExecuteNonQuery(@"
                ALTER TABLE [dbo].[DashboardConfiguration] ADD [IncludedProjectTags] NVARCHAR(MAX) NULL
            ");
        
        commandExecutor.ExecuteNonQuery(@"
                ALTER TABLE [dbo].[DashboardConfiguration] ADD [IncludedEnvironmentTags] NVARCHAR(MAX) NULL
            ");
        
        // With no WHERE clause, every existing row gets the same literal in both columns, so the
        // following NOT NULL change finds no NULL values.
        commandExecutor.ExecuteNonQuery("UPDATE [dbo].[DashboardConfiguration] SET\n    [IncludedProjectTags] = '||',\n    [IncludedEnvironmentTags] = '||'");
        // Both columns are made NOT NULL in one batch.
        commandExecutor.ExecuteNonQuery("ALTER TABLE [dbo].[DashboardConfiguration] ALTER COLUMN [IncludedProjectTags] NVARCHAR(MAX) NOT NULL;\nALTER TABLE [dbo].[DashboardConfiguration] ALTER COLUMN [IncludedEnvironmentTags] NVARCHAR(MAX) NOT NULL;");
    }
}
