using DbUp.Engine.Output;
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;

namespace Octopus.Upgraders.UpgradeScripts
{
    /// <summary>
    /// Alter the Interruption Git PR to allow tracking of the PR repository and status
    /// </summary>
    public class Script0726AddExtraFieldsToInterruptionPullRequest : UpgradeScript
    {
        public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
        {
            //nothing to export
        }

        public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
        {
            // Adds two NOT NULL columns with an empty default, so rows already in the table
            // receive a value.
            commandExecutor.ExecuteNonQuery(@"ALTER TABLE [dbo].[InterruptionPullRequest]
ADD [RepositoryUrl] nvarchar(250) NOT NULL DEFAULT '',
    [Status] nvarchar(50) NOT NULL DEFAULT ''");
        }
    }
}
