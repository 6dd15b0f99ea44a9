/*
 * Seeds the DataMigrationState row for the TaskLogAggregation migration so that it starts in
 * NotStarted status.
 */
using DbUp.Engine;
using DbUp.Engine.Output;
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;
using Octopus.Versioning;

namespace Octopus.Upgraders.UpgradeScripts
{
    public class Script0334TaskLogAggregationIntoMigrationStateTable : UpgradeScript
    {
        public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context){}
        public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
        {
            // The fixed Id DataMigrationStates-3 and an empty JSON object give the row no preset
            // settings.
            commandExecutor.ExecuteNonQuery(@"INSERT INTO [dbo].[DataMigrationState] ([Id], [Type], [Status], [JSON]) VALUES ('DataMigrationStates-3', 'TaskLogAggregation', 'NotStarted', '{}')");
        }
    }
}
