/*
 * Adds LastModified to RunbookSnapshot in three steps: add it as nullable, fill it from each row's
 * JSON, then make it NOT NULL. Export sets are not changed.
 */
using DbUp.Engine.Output;
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;

namespace Octopus.Upgraders.UpgradeScripts
{
    public class Script0474AddLastModifiedToRunbookSnapshot : UpgradeScript
    {
        public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
        {
        }

        public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
        {
            commandExecutor.ExecuteNonQuery(@"PRINT 'Normalization - RunbookSnapshot: Adding LastModified column to RunbookSnapshot table'

ALTER TABLE [dbo].[RunbookSnapshot] ADD
    [LastModified] DATETIMEOFFSET(7) NULL -- Set to non-nullable later");
            // JSON that is null or empty is read as '{}', and OUTER APPLY keeps every row. A
            // LastModified that is absent or equal to 1900-01-01 becomes 0001-01-01, so no nulls
            // are left for the NOT NULL change.
            commandExecutor.ExecuteNonQuery(@"PRINT 'Normalization - RunbookSnapshot: Populating new column'

UPDATE runbookSnapshot SET
    [LastModified] = COALESCE(NULLIF(json.[LastModified], '1900-01-01'), '0001-01-01')
FROM [dbo].[RunbookSnapshot] AS runbookSnapshot
OUTER APPLY OPENJSON(COALESCE(NULLIF(runbookSnapshot.[JSON], ''), '{}')) WITH (
    [LastModified] DATETIMEOFFSET(7) '$.LastModified'
) AS json");
            commandExecutor.ExecuteNonQuery(@"PRINT 'Normalization - RunbookSnapshot: Cleaning up'

ALTER TABLE [dbo].[RunbookSnapshot] ALTER COLUMN [LastModified] DATETIMEOFFSET(7) NOT NULL;");
        }
    }
}
