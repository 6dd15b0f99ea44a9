/*
 * Adds a NOT NULL AllRepositories flag to GitHubAccountCacheEntry, setting existing rows to 0 and
 * then removing the default.
 */
using DbUp.Engine.Output;
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;

namespace Octopus.Upgraders.UpgradeScripts;

public class Script0600AddAllRepositoriesToGitHubAccountCacheEntry : UpgradeScript
{
    public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
    {
        
    } 
    
    public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
    {
        // The temporary default lets the NOT NULL column be added to a table that already has
        // rows. After the constraint is dropped, each insert must supply AllRepositories
        // explicitly.
        commandExecutor.ExecuteNonQuery(@"
                ALTER TABLE [dbo].[GitHubAccountCacheEntry]
                ADD [AllRepositories] [bit] NOT NULL CONSTRAINT DF_GitHubAccountCacheEntry_AllRepositories DEFAULT 0

                ALTER TABLE [dbo].[GitHubAccountCacheEntry]
                DROP CONSTRAINT DF_GitHubAccountCacheEntry_AllRepositories
                ");
    }
}
