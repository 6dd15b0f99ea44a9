/*
 * Shrinks Space Name and Slug back to nvarchar(20), keeping their uniqueness constraints.
 */
using Octopus.Upgraders.ExportSet;

namespace Octopus.Upgraders.UpgradeScripts;

class Script0514RevertIncreaseSpaceNameAndSlugLengths : UpgradeScript
{
    public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context) { }

    public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
    {
        // The unique constraints are dropped first because SQL Server will not alter a column that
        // an index depends on, and they are re-added afterwards. The shrink fails if any stored
        // name or slug exceeds 20 characters.
        commandExecutor.ExecuteNonQuery(@"ALTER TABLE [dbo].[Space] DROP CONSTRAINT [UQ_SpaceNameUnique]");
        commandExecutor.ExecuteNonQuery(@"ALTER TABLE [dbo].[Space] DROP CONSTRAINT [UQ_SpaceSlugUnique]");

        commandExecutor.ExecuteNonQuery(@"    ALTER TABLE [dbo].[Space]
    ALTER COLUMN [Name] nvarchar(20) not null");

        commandExecutor.ExecuteNonQuery(@"    ALTER TABLE [dbo].[Space]
    ALTER COLUMN [Slug] nvarchar(20) not null");

        commandExecutor.ExecuteNonQuery(@"ALTER TABLE [dbo].[Space]
ADD CONSTRAINT [UQ_SpaceNameUnique] UNIQUE NONCLUSTERED 
(
	[Name]
)");
        commandExecutor.ExecuteNonQuery(@"ALTER TABLE [dbo].[Space]
ADD CONSTRAINT [UQ_SpaceSlugUnique] UNIQUE NONCLUSTERED
(
	[Slug]
)");
    }
}
