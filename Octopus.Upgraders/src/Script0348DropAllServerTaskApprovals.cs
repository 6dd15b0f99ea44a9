using DbUp.Engine.Output;
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;

namespace Octopus.Upgraders.UpgradeScripts;

public class Script0348DropAllServerTaskApprovals : UpgradeScript
{
    /// <summary>
    /// The server root level export does not include the ServerTaskApprovals table, so we don't need to do anything for the export set
    /// </summary>
    /// <param name="exportSet"></param>
    /// <param name="context"></param>
    public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
    {
    }

    public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
    {
        // TRUNCATE removes every approval, not only orphaned ones. It fails if any foreign key
        // references this table.
        commandExecutor.ExecuteNonQuery(
            "TRUNCATE TABLE [ServerTaskApproval]");
    }
}
