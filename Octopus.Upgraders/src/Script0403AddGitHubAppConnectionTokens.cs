/*
 * Adds nullable Token and TokenExpiry columns to GitHubAppConnection with a single ALTER
 * statement.
 */
using DbUp.Engine.Output;
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;

namespace Octopus.Upgraders.UpgradeScripts;

public class Script0403AddGitHubAppConnectionTokens : UpgradeScript
{
    public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
    {
    }

    public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
    {
        // Both columns are nullable, so existing connection rows stay valid with no token stored.
        commandExecutor.ExecuteNonQuery(@"
ALTER TABLE [dbo].[GitHubAppConnection]
ADD [Token] [nvarchar](255) NULL,
    [TokenExpiry] [datetimeoffset](7) NULL;
");
    }
}
