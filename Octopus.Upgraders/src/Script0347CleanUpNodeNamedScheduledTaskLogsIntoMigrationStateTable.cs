/*
 * Queues a data migration by inserting a DataMigrationState row of type
 * CleanUpNodeNamedScheduledTaskLogs with status NotStarted and empty JSON state.
 */
using DbUp.Engine.Output;
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;

namespace Octopus.Upgraders.UpgradeScripts;

public class Script0347CleanUpNodeNamedScheduledTaskLogsIntoMigrationStateTable : UpgradeScript
{
    public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
    {
    }

    public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
    {
        // The Id is a fixed GUID literal, so every server running this script gets a row with the
        // same key.
        commandExecutor.ExecuteNonQuery(
            "INSERT INTO [dbo].[DataMigrationState] ([Id], [Type], [Status], [JSON]) VALUES ('6643D785-9826-4CC0-89A4-D72B88CDA528', 'CleanUpNodeNamedScheduledTaskLogs', 'NotStarted', '{}')");
    }
}
