/*
 * Drops three tables from the [dbo] schema in one batch, leaving export sets unchanged. IF EXISTS
 * turns each drop into a no-op when the table is absent, so the script also runs on databases that
 * never had them.
 */
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;
using DbUp.Engine.Output;

namespace Octopus.Upgraders.UpgradeScripts
{
    public class Script0700RemoveTenantMissingVariablesReadModelTables : UpgradeScript
    {
        public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
        {
        }

        public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
        {
            commandExecutor.ExecuteNonQuery(@"
            DROP TABLE IF EXISTS [dbo].[TenantMissingVariablesEnvironment];
            DROP TABLE IF EXISTS [dbo].[TenantMissingVariablesReadModel];
            DROP TABLE IF EXISTS [dbo].[TenantMissingVariablesCompleteness];
            ");
        }
    }
}
