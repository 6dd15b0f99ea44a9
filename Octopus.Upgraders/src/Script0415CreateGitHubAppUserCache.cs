/*
 * Creates the GitHubAppUserCacheEntry table, which holds a name and primary email for each user;
 * the export set is not changed.
 */
using DbUp.Engine.Output;
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;
using Octopus.Upgraders.UpgradeScripts;


namespace Octopus.Upgraders.UpgradeScripts;

public class Script0415CreateGitHubAppUserCache : UpgradeScript
{
    public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context) { }

    public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
    {
        // The unique constraint on UserId allows at most one row per user. The cascading foreign
        // key deletes that row along with its User, and the timestamp DataVersion changes on every
        // write.
        commandExecutor.ExecuteNonQuery(@"
CREATE TABLE [dbo].[GitHubAppUserCacheEntry] (
    [Id] [nvarchar](50) NOT NULL CONSTRAINT [PK_GitHubAppUserCacheEntry_Id] PRIMARY KEY CLUSTERED,
    [UserId] [nvarchar](50) NOT NULL,
    [PrimaryEmail] [nvarchar](255) NULL,
    [Name] [nvarchar](255) NULL,
    [LastModified] [datetimeoffset](7) NOT NULL,
    [DataVersion] [timestamp] NOT NULL
)

ALTER TABLE [dbo].[GitHubAppUserCacheEntry] ADD CONSTRAINT [UQ_GitHubAppUserCacheEntryUniqueTokenPerUser] UNIQUE NONCLUSTERED 
(
	[UserId] ASC
)

ALTER TABLE [dbo].[GitHubAppUserCacheEntry] WITH CHECK ADD CONSTRAINT [FK_GitHubAppUserCacheEntry_UserId] FOREIGN KEY([UserId])
REFERENCES [dbo].[User] ([Id])
ON DELETE CASCADE
");
    }
}
