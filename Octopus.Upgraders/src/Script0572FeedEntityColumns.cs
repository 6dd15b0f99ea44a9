/*
 * Adds a required LastModified column to Feed in three steps: add it as nullable, fill every
 * existing row, then make it NOT NULL.
 */
using DbUp.Engine.Output;
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;

namespace Octopus.Upgraders.UpgradeScripts
{
    [UpgradeScript]
    public class Script0572FeedEntityColumns : UpgradeScript
    {
        const string AddLastModifiedColumn = "ALTER TABLE [dbo].[Feed] ADD [LastModified] DATETIMEOFFSET(7) NULL";
        const string SetLastModifiedDates = "UPDATE [dbo].[Feed] SET [LastModified] = '0001-01-01'";
        const string MakeLastModifiedNonNullable = "ALTER TABLE [dbo].[Feed] ALTER COLUMN [LastModified] DATETIMEOFFSET(7) NOT NULL";

        public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
        {
            // We don't need to migrate the exported data
        }

        public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
        {
            // The order matters. NOT NULL cannot be applied while existing rows hold NULL, so the
            // fill with '0001-01-01', the earliest datetimeoffset date, runs between the add and
            // the alter.
            commandExecutor.ExecuteNonQuery(AddLastModifiedColumn);
            commandExecutor.ExecuteNonQuery(SetLastModifiedDates);
            commandExecutor.ExecuteNonQuery(MakeLastModifiedNonNullable);
        }
    }
}
