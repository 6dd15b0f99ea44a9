/*
 * Adds a ROWVERSION DataVersion column and a LastModified column to Blob, sets LastModified to the
 * minimum date on every row, then makes it NOT NULL and drops JSON. DataVersion needs no
 * population step because SQL Server assigns rowversion values itself, including to existing rows.
 * LastModified starts nullable so the ALTER can run on a table that already has rows.
 */
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;
using DbUp.Engine.Output;

namespace Octopus.Upgraders.UpgradeScripts
{
    public class Script0444NormalizeBlob : UpgradeScript
    {
        public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
        {
        }

        public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
        {
            commandExecutor.ExecuteNonQuery(@"PRINT 'Normalization - Blob: Adding new columns to Blob table'

ALTER TABLE [dbo].[Blob] ADD
    [DataVersion] ROWVERSION NOT NULL,
    [LastModified] [datetimeoffset](7) NULL -- Set to non-nullable later");

            commandExecutor.ExecuteNonQuery(@"PRINT 'Normalization - Blob: Populating new columns'

UPDATE [dbo].[Blob]
SET [LastModified] = '0001-01-01 00:00:00';");

            commandExecutor.ExecuteNonQuery(@"PRINT 'Normalization - Blob: Cleaning up'

ALTER TABLE [dbo].[Blob] ALTER COLUMN [LastModified] datetimeoffset(7) NOT NULL;
ALTER TABLE [dbo].[Blob] DROP COLUMN [JSON];");
        }
    }
}
