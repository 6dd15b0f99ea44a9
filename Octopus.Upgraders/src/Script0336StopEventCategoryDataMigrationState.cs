/*
 * Marks the build information event category data migration as Finished.
 */
using DbUp.Engine.Output;
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;
using Octopus.Versioning;

namespace Octopus.Upgraders.UpgradeScripts
{
    class Script0336StopEventCategoryDataMigrationState : UpgradeScript
    {
        public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context) { }
        
        public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
        {
            // This matches the same Id that Script0335AddEventCategoryDataMigrationState inserted.
            // If that row is absent, no rows change and no error is raised.
            commandExecutor.ExecuteNonQuery(@"
                    UPDATE [dbo].[DataMigrationState]
                    SET [Status] = 'Finished'
                    WHERE [Id] = '784849b7-78fb-4350-8c01-3c446f25f832'
");
        }
    }
}
