/*
 * Fills NULL DataMigrationState JSON values with '{}' and then makes the column NOT NULL. The
 * update must come first, or the ALTER fails on remaining NULLs.
 */
using DbUp.Engine.Output;
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;

namespace Octopus.Upgraders.UpgradeScripts;

public class Script0456MakeDataMigrationStateJsonNonNull : UpgradeScript
{
    public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
    {
    }

    public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
    {
        commandExecutor.ExecuteNonQuery(@"PRINT 'Normalization - DataMigrationState: Populating NULL JSON default value'
UPDATE [dbo].[DataMigrationState] SET [JSON] = COALESCE([JSON], '{}');");

        commandExecutor.ExecuteNonQuery(@"PRINT 'Normalization - DataMigrationState: Setting JSON to NOT NULL'
ALTER TABLE [dbo].[DataMigrationState] ALTER COLUMN [JSON] NVARCHAR(MAX) NOT NULL;");
    }
}
