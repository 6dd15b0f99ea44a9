using DbUp.Engine.Output;
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;

namespace Octopus.Upgraders.UpgradeScripts;

public class Script0395SeedUserOnboardingTable : UpgradeScript
{
    public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
    {
    }

    public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
    {
        // The table needs data as soon as possible as the user endpoint references the table for every user.
        commandExecutor.ExecuteNonQuery(@"
INSERT INTO [dbo].[UserOnboarding] (Id, UserId, WelcomeDialogDismissedDate, LastModified)
(
    SELECT 
        CONCAT('UserOnboarding-', ROW_NUMBER() OVER( ORDER BY Id)),
        Id,
        '1900-1-1 00:00:00',
        GETUTCDATE()
    FROM 
        [dbo].[User]
)
");
    }
}
