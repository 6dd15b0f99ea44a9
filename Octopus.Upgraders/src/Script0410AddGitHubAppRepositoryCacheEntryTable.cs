/*
 * Creates the GitHubRepositoryCacheEntry table, with a clustered primary key on Id.
 */
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;
using DbUp.Engine.Output;

namespace Octopus.Upgraders.UpgradeScripts
{
    public class Script0410AddGitHubAppRepositoryCacheEntryTable : UpgradeScript
    {
        public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
        {
        }

        public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
        {
            // The unique constraint rejects a second row with the same RepositoryId and SpaceId,
            // such as two entries for one repository in one space. The same repository under
            // another SpaceId is allowed. DataVersion is a rowversion that the server sets on
            // every insert and update.
            commandExecutor.ExecuteNonQuery(@"
CREATE TABLE [dbo].[GitHubRepositoryCacheEntry](
	[Id] [nvarchar](50) NOT NULL CONSTRAINT [PK_GitHubRepositoryCacheEntry_Id] PRIMARY KEY CLUSTERED,
	[RepositoryId] [nvarchar](50) NOT NULL,
	[Name] [nvarchar](100) NOT NULL,
	[SpaceId] [nvarchar](50) NOT NULL,
	[LastModified] [datetimeoffset](7) NOT NULL,
	[DataVersion] [timestamp] NOT NULL
)

CREATE NONCLUSTERED INDEX [IX_GitHubRepositoryCacheEntry_RepositoryIdSpaceId] ON [dbo].[GitHubRepositoryCacheEntry]
(
    [RepositoryId] ASC,
    [SpaceId] ASC
)

ALTER TABLE [dbo].[GitHubRepositoryCacheEntry] ADD  CONSTRAINT [UQ_GitHubRepositoryCacheEntryUniquePerRepositorySpace] UNIQUE NONCLUSTERED 
(
    [RepositoryId] ASC,
    [SpaceId] ASC
)
");
        }
    }
}
