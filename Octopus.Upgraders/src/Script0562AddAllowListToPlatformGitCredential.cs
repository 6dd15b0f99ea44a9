/*
 * Sets RepositoryRestrictions on every PlatformHub GitCredential JSON document. The statement has
 * no WHERE clause, so any existing value is overwritten.
 */
using DbUp.Engine.Output;
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;

namespace Octopus.Upgraders.UpgradeScripts;

class Script0562AddAllowListToPlatformGitCredential : UpgradeScript
{
    public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
    {
    }

    public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
    {
        // JSON_QUERY marks the literal as JSON, so JSON_MODIFY inserts an object. A plain string
        // here would be stored as an escaped string value instead.
        var sql = @"UPDATE [PlatformHub].[GitCredential]
SET [JSON] = JSON_MODIFY([JSON], '$.RepositoryRestrictions', JSON_QUERY('{""Enabled"":""false"", ""AllowedRepositories"":[]}'))";
        commandExecutor.ExecuteNonQuery(sql);
    }
}
