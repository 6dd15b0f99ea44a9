/*
 * Creates the UserOnboarding table linked to User, then adds a unique index on its UserId, so each
 * user has at most one onboarding row.
 */
using DbUp.Engine.Output;
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;

namespace Octopus.Upgraders.UpgradeScripts;

public class Script0394CreateUserOnboardingTable : UpgradeScript
{
    public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
    {
    }

    public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
    {
        // ON DELETE CASCADE removes a user's onboarding row when the user is deleted. DataVersion
        // is a timestamp (rowversion) column that SQL Server changes on every write.
        commandExecutor.ExecuteNonQuery(@"
CREATE TABLE [dbo].[UserOnboarding]
(
    [Id] NVARCHAR(50) NOT NULL CONSTRAINT [PK_UserOnboarding_Id] PRIMARY KEY CLUSTERED,
    [UserId] NVARCHAR(50) NOT NULL CONSTRAINT [FK_UserOnboarding_UserId] FOREIGN KEY (UserId) REFERENCES [User](Id) ON DELETE CASCADE,
    [WelcomeDialogDismissedDate] [datetimeoffset](7) NULL,
    [LastModified] [datetimeoffset](7) NOT NULL,
    [DataVersion] [timestamp] NOT NULL
)
");

        // Runs as a second statement because the index needs the table to exist first.
        commandExecutor.ExecuteNonQuery(@"
CREATE UNIQUE INDEX UQ_UserOnboarding_UserId
ON [dbo].[UserOnboarding] (UserId);
");
    }
}
