/*
 * Adds a nullable callout-dismissed timestamp to UserOnboarding and gives every existing row the
 * same fixed past value.
 */
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;
using DbUp.Engine.Output;

namespace Octopus.Upgraders.UpgradeScripts
{
    public class Script0446SeedUserOnboardingCalloutDismissedDate : UpgradeScript
    {
        public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
        {
        }

        public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
        {
            commandExecutor.ExecuteNonQuery(@"
ALTER TABLE [dbo].[UserOnboarding] ADD [TargetTagNewConceptCalloutDismissedDate] [datetimeoffset](7) NULL;
");

            // The statement has no WHERE clause, so every row present now is set. The column has
            // no default, so rows inserted later stay NULL unless they are written.
            commandExecutor.ExecuteNonQuery(@"
UPDATE [dbo].[UserOnboarding]
SET TargetTagNewConceptCalloutDismissedDate = '1900-01-01 00:00:00';
");
        }
    }
}
