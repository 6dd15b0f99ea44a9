/*
 * Adds four nullable profile columns (Login, Name, PrimaryEmail, AvatarUrl) to GitHubAppToken,
 * then drops the GitHubAppUserCacheEntry table.
 */
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;
using DbUp.Engine.Output;

namespace Octopus.Upgraders.UpgradeScripts
{
    public class Script0420MoveGitHubAppUserCacheToTokenTable : UpgradeScript
    {
        public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
        {
        }

        public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
        {
            commandExecutor.ExecuteNonQuery(@"
ALTER TABLE [dbo].[GitHubAppToken]
ADD [Login] [nvarchar](255) NULL,
    [Name] [nvarchar](255) NULL,
    [PrimaryEmail] [nvarchar](255) NULL,
    [AvatarUrl] [nvarchar](500) NULL;
");

            // No rows are copied out of this table before it is dropped, so existing token rows
            // hold NULL in the new columns.
            commandExecutor.ExecuteNonQuery(@"
DROP TABLE [dbo].[GitHubAppUserCacheEntry]
");
        }
    }
}
