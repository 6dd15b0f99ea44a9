/*
 * Widens the GitHub app token columns to nvarchar(400).
 */
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;
using DbUp.Engine.Output;

namespace Octopus.Upgraders.UpgradeScripts
{
    class Script0407IncreaseGitHubTokenDbFieldsSizes : UpgradeScript
    {
        public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
        {
        }

        public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
        {
            // NOT NULL is restated in each ALTER COLUMN because the statement sets nullability
            // afresh, and leaving it out could make the column nullable.
            commandExecutor.ExecuteNonQuery("ALTER TABLE [dbo].[GitHubAppToken] ALTER COLUMN [Token] NVARCHAR(400) NOT NULL");
            commandExecutor.ExecuteNonQuery("ALTER TABLE [dbo].[GitHubAppToken] ALTER COLUMN [RefreshToken] NVARCHAR(400) NOT NULL");
            commandExecutor.ExecuteNonQuery("ALTER TABLE [dbo].[GitHubAppConnection] ALTER COLUMN [Token] NVARCHAR(400) NOT NULL");
        }
    }
}
