/*
 * Drops the TaskLogRelationship and TaskLogEntry tables from the SQL database; the export-set
 * upgrade does nothing.
 */
using DbUp.Engine.Output;
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;

namespace Octopus.Upgraders.UpgradeScripts;

class Script0352DeleteTaskLogEntryTables : UpgradeScript
{
    public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
    {
    }

    public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
    {
        // A plain DROP TABLE fails if the table is absent, so both tables must exist when this
        // runs.
        commandExecutor.ExecuteNonQuery("DROP TABLE [dbo].[TaskLogRelationship];");
        commandExecutor.ExecuteNonQuery("DROP TABLE [dbo].[TaskLogEntry];");
    }
}
