/*
 * Adds a LastModified column to ProjectGroup in three steps: add it as nullable, set every row to
 * the lowest datetimeoffset value, then make it NOT NULL.
 */
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;
using DbUp.Engine.Output;

namespace Octopus.Upgraders.UpgradeScripts
{
    public class Script0447AddLastModifiedToProjectGroup : UpgradeScript
    {
        public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
        {
        }

        public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
        {
            commandExecutor.ExecuteNonQuery(@"PRINT 'Normalization - ProjectGroup: Adding new column to ProjectGroup table'

ALTER TABLE [dbo].[ProjectGroup] ADD
    [LastModified] [datetimeoffset](7) NULL -- Set to non-nullable later");

            // Every row must hold a value before the next step, or the NOT NULL change fails.
            commandExecutor.ExecuteNonQuery(@"PRINT 'Normalization - ProjectGroup: Populating column'

UPDATE [dbo].[ProjectGroup]
SET [LastModified] = '0001-01-01 00:00:00';");

            // This alter succeeds only because the previous update left no NULLs in the column.
            commandExecutor.ExecuteNonQuery(@"PRINT 'Normalization - ProjectGroup: Setting column to non-nullable'

ALTER TABLE [dbo].[ProjectGroup] ALTER COLUMN [LastModified] datetimeoffset(7) NOT NULL;");
        }
    }
}
