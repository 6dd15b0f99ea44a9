/*
 * Creates the UserSession table, one row per session with its ValidToDate, tied to User, and
 * indexes its UserId column.
 */
using DbUp.Engine.Output;
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;

namespace Octopus.Upgraders.UpgradeScripts;

public class Script0400AddUserSessionTable : UpgradeScript
{
    public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
    {
    }

    public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
    {
        // UserId is not unique here, so a user can have many sessions; deleting the user cascades
        // to all of them.
        commandExecutor.ExecuteNonQuery(@"
CREATE TABLE [dbo].[UserSession](
    [Id] [nvarchar](50) NOT NULL CONSTRAINT [PK_UserSession_Id] PRIMARY KEY CLUSTERED,
    [UserId] [nvarchar](50) NOT NULL CONSTRAINT FK_UserSession_UserId FOREIGN KEY (UserId) REFERENCES [User](Id) ON DELETE CASCADE,
    [ValidToDate] [datetimeoffset](7) NOT NULL,
    [LastModified] [datetimeoffset](7) NOT NULL,
    [DataVersion] [timestamp] NOT NULL
)
            ");

        // The nonclustered index on UserId speeds up finding a user's sessions, including the
        // deletes run by the cascade.
        commandExecutor.ExecuteNonQuery(@"
                CREATE NONCLUSTERED INDEX IX_UserSession_UserId
                ON [dbo].[UserSession] ([UserId])
            ");
    }
}
