/*
 * Makes GitHub repository cache entries unique per RepositoryId alone and drops the SpaceId
 * column. Duplicate rows are deleted first, keeping one per repository, then the old
 * repository-and-space index and unique constraint are replaced with repository-only ones, and the
 * column is dropped last.
 */
using DbUp.Engine.Output;
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;

namespace Octopus.Upgraders.UpgradeScripts;

public class Script0715DropSpaceIdColumnFromGitHubRepositoryCacheEntryTable : UpgradeScript
{
    public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
    {
    }

    public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
    {
        // Cleanup any redundant rows resulting from duplicate records for the same repository (but a different SpaceId)
        // We're assuming the last modified row is the most up-to-date
        commandExecutor.ExecuteNonQuery(@"
WITH LastModified AS (
    SELECT Id, ROW_NUMBER() OVER (PARTITION BY RepositoryId ORDER BY LastModified DESC, Id DESC) AS Rank
    FROM [dbo].[GitHubRepositoryCacheEntry]
    )
DELETE FROM LastModified
WHERE Rank > 1");
        // The delete above keeps exactly one row per RepositoryId, with Id DESC breaking ties on
        // LastModified, so the unique constraint added below cannot fail on duplicates.
        commandExecutor.ExecuteNonQuery("DROP INDEX [IX_GitHubRepositoryCacheEntry_RepositoryIdSpaceId] on [dbo].[GitHubRepositoryCacheEntry]");
        commandExecutor.ExecuteNonQuery("ALTER TABLE [dbo].[GitHubRepositoryCacheEntry] DROP CONSTRAINT [UQ_GitHubRepositoryCacheEntryUniquePerRepositorySpace]");
        commandExecutor.ExecuteNonQuery("ALTER TABLE [dbo].[GitHubRepositoryCacheEntry] ADD CONSTRAINT [UQ_GitHubRepositoryCacheEntryUniquePerRepository] UNIQUE NONCLUSTERED ([RepositoryId] ASC)");
        commandExecutor.ExecuteNonQuery("CREATE NONCLUSTERED INDEX [IX_GitHubRepositoryCacheEntry_RepositoryId] ON [dbo].[GitHubRepositoryCacheEntry] ([RepositoryId] ASC)");
        // Runs only after the old index and constraint have been removed.
        commandExecutor.ExecuteNonQuery("ALTER TABLE [dbo].[GitHubRepositoryCacheEntry] DROP COLUMN SpaceId");
    }
}
