/*
 * Creates GitHubAppConnection, which links a space to an installation and an external connection
 * id. It adds indexes on SpaceId and InstallationId, a unique SpaceId and InstallationId pair, and
 * a cascading foreign key to Space.
 */
using DbUp.Engine.Output;
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;

namespace Octopus.Upgraders.UpgradeScripts;

public class Script0402CreateGitHubAppConnectionsTable : UpgradeScript
{
    public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
    {
    }

    public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
    {
        // The statements run in one batch, and the table must exist before its indexes and
        // constraints are added. The unique pair lets one installation connect to many spaces, but
        // only once per space. Deleting a space deletes its connections. The index names use the
        // GitHubConnection prefix, not the table name.
        commandExecutor.ExecuteNonQuery(
            @"
CREATE TABLE [dbo].[GitHubAppConnection] (
    [Id] [nvarchar](50) NOT NULL CONSTRAINT [PK_GitHubAppConnection_Id] PRIMARY KEY CLUSTERED,
    [SpaceId] [nvarchar](50) NOT NULL,
    [ExternalConnectionId] [nvarchar](50) NOT NULL,
    [InstallationId] [nvarchar](50) NOT NULL,
    [LastModified] [datetimeoffset](7) NOT NULL,
    [DataVersion] [timestamp] NOT NULL
)

CREATE NONCLUSTERED INDEX [IX_GitHubConnection_SpaceId] ON [dbo].[GitHubAppConnection]
(
    [SpaceId] ASC
)

CREATE NONCLUSTERED INDEX [IX_GitHubConnection_InstallationId] ON [dbo].[GitHubAppConnection]
(
    [InstallationId] ASC
)

ALTER TABLE [dbo].[GitHubAppConnection] ADD  CONSTRAINT [UQ_GitHubAppConnectionUniquePerInstallationPerSpace] UNIQUE NONCLUSTERED 
(
    [SpaceId] ASC,
    [InstallationId] ASC
)

ALTER TABLE [dbo].[GitHubAppConnection] WITH CHECK ADD CONSTRAINT [FK_GitHubAppConnection_SpaceId] FOREIGN KEY([SpaceId])
REFERENCES [dbo].[Space] ([Id])
ON DELETE CASCADE
"
        );
    }
}
