/*
 * Drops the ProvisioningRunbookId and DeprovisioningRunbookId columns from Channel, discarding
 * their data; export sets are unchanged.
 */
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;

namespace Octopus.Upgraders.UpgradeScripts
{
    public class Script0538RemoveProvisioningRunbooksFromChannel : UpgradeScript
    {
        public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
        {
        }

        public override void UpgradeSql(IDbCommandExecutor commandExecutor, DbUp.Engine.Output.IUpgradeLog log)
        {
            // Both statements are sent in one command, so they run as one batch.
            commandExecutor.ExecuteNonQuery(@"
                ALTER TABLE Channel DROP COLUMN ProvisioningRunbookId;
                ALTER TABLE Channel DROP COLUMN DeprovisioningRunbookId;
            ");
        }
    }
}
