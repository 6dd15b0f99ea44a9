/*
 * Registers a data migration state row for the build information event category migration, with
 * its batch settings.
 */
using DbUp.Engine.Output;
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;
using Octopus.Versioning;

namespace Octopus.Upgraders.UpgradeScripts
{
    public class Script0335AddEventCategoryDataMigrationState : UpgradeScript
    {
        public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context) { }
        
        public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
        {
            // In this interpolated verbatim string, doubled braces and doubled quotes become
            // literal characters, so the stored JSON is
            // {"BatchSize":250,"DelayBetweenBatchesInSeconds":600}.
            commandExecutor.ExecuteNonQuery($@"
                INSERT INTO [dbo].[DataMigrationState] ([Id], [Type], [Status], [JSON])
                VALUES ('784849b7-78fb-4350-8c01-3c446f25f832', 'BuildInformationEventCategoryDataMigrationState', 'NotStarted', '{{""BatchSize"":250,""DelayBetweenBatchesInSeconds"":600}}')
");
        }
    }
}
