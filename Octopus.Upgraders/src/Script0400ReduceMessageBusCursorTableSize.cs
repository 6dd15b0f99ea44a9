/*
 * Drops the Json column from MessageBusCursor in the SQL step, leaving export sets unchanged.
 */
using DbUp.Engine.Output;
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;

namespace Octopus.Upgraders.UpgradeScripts;

public class Script0400ReduceMessageBusCursorTableSize : UpgradeScript
{
    public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
    {
    }

    public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
    {
        // Any data in the column is lost. The table name has no schema prefix, so it resolves
        // through the connection's default schema.
        commandExecutor.ExecuteNonQuery("ALTER TABLE MessageBusCursor DROP COLUMN [Json]");
    }
}
