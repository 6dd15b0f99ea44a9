/*
 * Drops the MachineScriptTask table outright. This DROP TABLE has no IF EXISTS, so the command
 * fails if the table is already gone.
 */
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;
using DbUp.Engine.Output;

namespace Octopus.Upgraders.UpgradeScripts
{
    public class Script0406DropMachineScriptTaskTable : UpgradeScript
    {
        public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
        {
        }

        public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
        {
            commandExecutor.ExecuteNonQuery("drop table [dbo].[MachineScriptTask]");
        }
    }
}
