/*
 * Creates GitHubAccountCacheEntry, which caches an account's id, login, avatar URL and type for
 * each installation. It adds an index and a unique constraint on InstallationId.
 */
using DbUp.Engine.Output;
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;

namespace Octopus.Upgraders.UpgradeScripts;

public class Script0403CreateGitHubAppConnectionsCacheTable : UpgradeScript
{
    public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
    {
    }

    public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
    {
        // The unique constraint allows one cached entry per installation and builds its own index
        // next to IX_GitHubAccountCacheEntry_InstallationId. The primary key is named after
        // GitHubInstallationCacheEntry, not after the table.
        commandExecutor.ExecuteNonQuery(
            @"
CREATE TABLE [dbo].[GitHubAccountCacheEntry] (
    [Id] [nvarchar](50) NOT NULL CONSTRAINT [PK_GitHubInstallationCacheEntry_Id] PRIMARY KEY CLUSTERED,
    [InstallationId] [nvarchar](50) NOT NULL,
    [AccountId] [nvarchar](50) NOT NULL,
    [AccountLogin] [nvarchar](40) NOT NULL,
    [AccountAvatarUrl] [nvarchar](500) NOT NULL,
    [AccountType] [nvarchar](20) NOT NULL,
    [LastModified] [datetimeoffset](7) NOT NULL,
    [DataVersion] [timestamp] NOT NULL
)


CREATE NONCLUSTERED INDEX [IX_GitHubAccountCacheEntry_InstallationId] ON [dbo].[GitHubAccountCacheEntry]
(
    [InstallationId] ASC
)

ALTER TABLE [dbo].[GitHubAccountCacheEntry] ADD  CONSTRAINT [UQ_GitHubAccountCacheEntryUniquePerInstallation] UNIQUE NONCLUSTERED 
(
    [InstallationId] ASC
)
"
        );
    }
}
