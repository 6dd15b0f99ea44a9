/*
 * Creates GitHubAppToken, which holds a token and a refresh token with their expiry times for a
 * user. It then adds a unique constraint on UserId and a cascading foreign key to User.
 */
using DbUp.Engine.Output;
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;

namespace Octopus.Upgraders.UpgradeScripts;

public class Script0398CreateGitHubAppTokenTable : UpgradeScript
{
    public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
    {
    }

    public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
    {
        // The three statements run in this order in one batch. The unique constraint limits each
        // user to at most one row, and deleting the user deletes that row. WITH CHECK validates
        // existing rows against the foreign key, though the new table holds none yet.
        commandExecutor.ExecuteNonQuery(
            @"
CREATE TABLE [dbo].[GitHubAppToken] (
    [Id] [nvarchar](50) NOT NULL CONSTRAINT [PK_GitHubAppToken_Id] PRIMARY KEY CLUSTERED,
    [UserId] [nvarchar](50) NOT NULL,
    [Token] [nvarchar](255) NOT NULL,
    [TokenExpiry] [datetimeoffset](7) NOT NULL,
    [RefreshToken] [nvarchar](255) NOT NULL,
    [RefreshTokenExpiry] [datetimeoffset](7) NOT NULL,
    [LastModified] [datetimeoffset](7) NOT NULL,
    [DataVersion] [timestamp] NOT NULL
)

ALTER TABLE [dbo].[GitHubAppToken] ADD CONSTRAINT [UQ_GitHubAppTokenUniqueTokenPerUser] UNIQUE NONCLUSTERED 
(
	[UserId] ASC
)

ALTER TABLE [dbo].[GitHubAppToken] WITH CHECK ADD CONSTRAINT [FK_GitHubAppToken_UserId] FOREIGN KEY([UserId])
REFERENCES [dbo].[User] ([Id])
ON DELETE CASCADE
"
        );
    }
}
