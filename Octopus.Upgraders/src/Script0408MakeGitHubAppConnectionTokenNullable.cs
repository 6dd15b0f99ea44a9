/*
 * Lets GitHubAppConnection.Token hold null while keeping its nvarchar(400) size. ALTER COLUMN
 * restates the full type, so the length has to be repeated here.
 */
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;
using DbUp.Engine.Output;

namespace Octopus.Upgraders.UpgradeScripts
{
    public class Script0408MakeGitHubAppConnectionTokenNullable : UpgradeScript
    {
        public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
        {
        }

        public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
        {
            commandExecutor.ExecuteNonQuery("ALTER TABLE [dbo].[GitHubAppConnection] ALTER COLUMN [Token] NVARCHAR(400) NULL");
        }
    }
}
