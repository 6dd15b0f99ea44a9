/*
 * Removes the UpdateDeploymentHistory and UpdateRunbookRunHistory stored procedures from dbo; IF
 * EXISTS turns each drop into a no-op when the procedure is already gone, so the script succeeds
 * whether or not they exist.
 */
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;

namespace Octopus.Upgraders.UpgradeScripts;

public class Script0460DropUpdateDeploymentHistoryAndUpdateRunbookRunHistoryProcedures : UpgradeScript
{
    public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
    {
    }

    public override void UpgradeSql(IDbCommandExecutor commandExecutor, DbUp.Engine.Output.IUpgradeLog log)
    {
        commandExecutor.ExecuteNonQuery("DROP PROCEDURE IF EXISTS [dbo].[UpdateDeploymentHistory]");
        commandExecutor.ExecuteNonQuery("DROP PROCEDURE IF EXISTS [dbo].[UpdateRunbookRunHistory]");
    }
}
