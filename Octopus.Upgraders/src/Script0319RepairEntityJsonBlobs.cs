/*
 * Removes the DataVersion and LastModified properties from the JSON column of every row in the
 * Space, Team and MachineScriptTask tables.
 */
using Octopus.Core.Initialization;
using DbUp.Engine.Output;
using Octopus.Upgraders.ExportSet;

namespace Octopus.Upgraders.UpgradeScripts;

public class Script0319RepairEntityJsonBlobs : UpgradeScript
{
    private static readonly string[] TablesToRepair = ["Space", "Team", "MachineScriptTask"];

    public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
    {
    }

    public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
    {
        foreach (var table in TablesToRepair)
        {
            // In lax mode, JSON_MODIFY with a NULL value deletes the key. Nesting two calls
            // removes both keys in one UPDATE per table, and rows that lack those keys keep their
            // other content.
            var sql = "UPDATE [dbo].[" + table +
                      "] SET [JSON] = JSON_MODIFY(JSON_MODIFY([JSON], '$.DataVersion', NULL), '$.LastModified', NULL)";
            commandExecutor.ExecuteNonQuery(sql);
        }
    }
}
