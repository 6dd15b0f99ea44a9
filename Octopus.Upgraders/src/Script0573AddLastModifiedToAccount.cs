/*
 * Adds a required LastModified column to Account. Every existing row gets the date '0001-01-01'.
 * Export data is unchanged.
 */
using DbUp.Engine.Output;
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;

namespace Octopus.Upgraders.UpgradeScripts
{
    [UpgradeScript]
    public class Script0573AddLastModifiedToAccount : UpgradeScript
    {
        public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
        {
            // We don't need to migrate the exported data
        }

        public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
        {
            // Adding the column as NOT NULL straight away would fail on a table that already has
            // rows, because no default is given. That is why it is added nullable, filled, then
            // altered, in that order.
            commandExecutor.ExecuteNonQuery("ALTER TABLE [dbo].[Account] ADD [LastModified] DATETIMEOFFSET(7) NULL");
            commandExecutor.ExecuteNonQuery("UPDATE [dbo].[Account] SET [LastModified] = '0001-01-01'");
            commandExecutor.ExecuteNonQuery("ALTER TABLE [dbo].[Account] ALTER COLUMN [LastModified] DATETIMEOFFSET(7) NOT NULL");
        }
    }
}
