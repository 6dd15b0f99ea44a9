/*
 * Transfers ownership of the Executions schema to dbo during the SQL upgrade; the export-set step
 * is empty, so exported data passes through unchanged.
 */
using DbUp.Engine.Output;
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;

namespace Octopus.Upgraders.UpgradeScripts
{
    public class Script0463AlterExecutionsSchemaWithAuthorization : UpgradeScript
    {
        public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
        {
        }

        public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
        {
            commandExecutor.ExecuteNonQuery("ALTER AUTHORIZATION ON SCHEMA::Executions TO dbo");
        }
    }
}
