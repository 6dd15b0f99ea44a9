/*
 * Drops the MachineHealthCheck table together with its BusinessProcess index. Export sets are
 * untouched.
 */
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;

namespace Octopus.Upgraders.UpgradeScripts;

class Script0375RemoveMachineHealthCheck : UpgradeScript
{
    public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
    {
    }

    public override void UpgradeSql(IDbCommandExecutor commandExecutor, DbUp.Engine.Output.IUpgradeLog log)
    {
        // Neither statement checks whether the object exists, so the script fails if the index or
        // the table is already gone.
        commandExecutor.ExecuteNonQuery("DROP INDEX [IX_MachineHealthCheck_BusinessProcess] ON [dbo].[MachineHealthCheck]");
        commandExecutor.ExecuteNonQuery("DROP TABLE [dbo].[MachineHealthCheck]");
    }
}
