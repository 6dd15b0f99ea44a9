/*
 * Deletes the one DataMigrationState row with the fixed Id below; the export set is left
 * unchanged.
 */
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;

namespace Octopus.Upgraders.UpgradeScripts;

public class Script0367RemoveBuildInformationDataMigrationState : UpgradeScript
{
    public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
    {
    }

    public override void UpgradeSql(IDbCommandExecutor commandExecutor, DbUp.Engine.Output.IUpgradeLog log)
    {
        // If no row has this Id, the statement deletes nothing.
        commandExecutor.ExecuteNonQuery(@"
                DELETE FROM [dbo].[DataMigrationState] WHERE [Id] = '784849b7-78fb-4350-8c01-3c446f25f832'
");
    }
}
