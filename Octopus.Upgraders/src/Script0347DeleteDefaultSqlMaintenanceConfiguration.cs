/*
 * Removes the Configuration row whose id is 'sqlmaintenance'; the export set is left unchanged.
 */
using DbUp.Engine.Output;
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;

namespace Octopus.Upgraders.UpgradeScripts;

public class Script0347DeleteDefaultSqlMaintenanceConfiguration : UpgradeScript
{
    public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
    {
    }

    public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
    {
        // If no such row exists, the delete affects zero rows and does not raise an error.
        const string sql = "delete from dbo.[Configuration] where id = 'sqlmaintenance'";
        commandExecutor.ExecuteNonQuery(sql);
    }
}
