/*
 * Adds nullable ProvisioningRunbookId and DeprovisioningRunbookId columns, each nvarchar(50), to
 * the Project table, and leaves the export set unchanged.
 */
using DbUp.Engine.Output;
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;
using Octopus.Versioning;

namespace Octopus.Upgraders.UpgradeScripts
{
    public class Script0529AddProvisioningRunbooksToProject : UpgradeScript
    {
        public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
        {
        }

        public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
        {
            // Both ALTER statements run in one command, and existing projects get NULL in both new
            // columns.
            commandExecutor.ExecuteNonQuery(@"
                ALTER TABLE Project ADD ProvisioningRunbookId nvarchar(50) NULL;
                ALTER TABLE Project ADD DeprovisioningRunbookId nvarchar(50) NULL;
            ");
        }
    }
}
