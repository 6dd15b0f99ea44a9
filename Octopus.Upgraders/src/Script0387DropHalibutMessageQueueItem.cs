/*
 * Removes the HalibutMessageQueueItem table together with all its rows. Export sets are not
 * changed.
 */
using DbUp.Engine.Output;
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;

namespace Octopus.Upgraders.UpgradeScripts
{
    public class Script0387DropHalibutMessageQueueItem : UpgradeScript
    {
        public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
        {
        }

        public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
        {
            // There is no IF EXISTS here, so the table must exist when this runs or the statement
            // raises an error.
            commandExecutor.ExecuteNonQuery(@"
DROP TABLE [dbo].[HalibutMessageQueueItem]
            ");
        }
    }
}
