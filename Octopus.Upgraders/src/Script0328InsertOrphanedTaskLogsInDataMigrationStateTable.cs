/*
 * Adds one DataMigrationState row of type OrphanedTaskLogs. The row has status NotStarted and an
 * empty JSON object.
 */
using System.Data.Common;
using DbUp.Engine.Output;
using Microsoft.Data.SqlClient;
using Newtonsoft.Json.Linq;
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;

namespace Octopus.Upgraders.UpgradeScripts
{
    public class Script0328InsertOrphanedTaskLogsInDataMigrationStateTable : UpgradeScript
    {
        public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
        {
            //nothing to do
        }

        public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
        {
            // The Id is fixed, so this script inserts exactly one row under that Id and never
            // reads existing state first.
            commandExecutor.ExecuteNonQuery(
                "INSERT INTO [dbo].[DataMigrationState] ([Id], [Type], [Status], [JSON]) VALUES ('DataMigrationStates-2', 'OrphanedTaskLogs', 'NotStarted', '{}')");
        }
    }
}
