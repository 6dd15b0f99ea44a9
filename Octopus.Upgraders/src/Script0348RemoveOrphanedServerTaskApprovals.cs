using DbUp.Engine.Output;
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;

namespace Octopus.Upgraders.UpgradeScripts;

public class Script0348RemoveOrphanedServerTaskApprovals : UpgradeScript
{
    public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
    {
    }

    public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
    {
        // Only approvals whose ServerTaskId has no matching task are removed.
        commandExecutor.ExecuteNonQuery(
            "DELETE FROM ServerTaskApproval WHERE ServerTaskId NOT IN (SELECT Id FROM ServerTask)");
    }
}
