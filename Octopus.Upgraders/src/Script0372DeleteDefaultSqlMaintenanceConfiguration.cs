/*
 * Deletes the Configuration row whose id is 'sqlmaintenance'. If no such row exists, the statement
 * changes nothing, and export sets are left as they are.
 */
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;

namespace Octopus.Upgraders.UpgradeScripts
{
    public class Script0372DeleteDefaultSqlMaintenanceConfiguration : UpgradeScript
    {
        public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
        {
        }

        public override void UpgradeSql(IDbCommandExecutor commandExecutor, DbUp.Engine.Output.IUpgradeLog log)
        {
            commandExecutor.ExecuteNonQuery("delete from dbo.[Configuration] where id = 'sqlmaintenance'");
        }
    }
}
