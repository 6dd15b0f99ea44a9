/*
 * Adds a DataVersion rowversion column and a required LastModified column to ActionTemplate.
 * Export data is unchanged.
 */
using DbUp.Engine.Output;
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;

namespace Octopus.Upgraders.UpgradeScripts
{
    [UpgradeScript]
    public class Script0574ActionTemplateEntityColumns : UpgradeScript
    {
        public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
        {
            // We don't need to migrate the exported data
        }

        public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
        {
            // A rowversion column can be added as NOT NULL in one step, because the server fills
            // in a value for every existing row.
            commandExecutor.ExecuteNonQuery("ALTER TABLE [dbo].[ActionTemplate] ADD [DataVersion] ROWVERSION NOT NULL");
            
            // LastModified has no such automatic value. It is added nullable, set to '0001-01-01'
            // on every row, and only then made NOT NULL.
            commandExecutor.ExecuteNonQuery("ALTER TABLE [dbo].[ActionTemplate] ADD [LastModified] DATETIMEOFFSET(7) NULL");
            commandExecutor.ExecuteNonQuery("UPDATE [dbo].[ActionTemplate] SET [LastModified] = '0001-01-01'");
            commandExecutor.ExecuteNonQuery("ALTER TABLE [dbo].[ActionTemplate] ALTER COLUMN [LastModified] DATETIMEOFFSET(7) NOT NULL");
        }
    }
}
