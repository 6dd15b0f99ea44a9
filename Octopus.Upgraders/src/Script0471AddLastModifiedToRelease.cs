/*
 * Adds LastModified to Release in three steps: add it as nullable, fill it from each row's JSON,
 * then make it NOT NULL. Export sets are not changed.
 */
using DbUp.Engine.Output;
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;

namespace Octopus.Upgraders.UpgradeScripts
{
    public class Script0471AddLastModifiedToRelease : UpgradeScript
    {
        public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
        {
        }

        public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
        {
            commandExecutor.ExecuteNonQuery(@"PRINT 'Normalization - Release: Adding new column to Release table'

ALTER TABLE [dbo].[Release] ADD
    [LastModified] [datetimeoffset](7) NULL -- Set to non-nullable later");
            // An empty or null JSON value is parsed as '{}'. A LastModified that is missing, or
            // equal to 1900-01-01, is stored as 0001-01-01, so every row has a value before the
            // NOT NULL change that follows.
            commandExecutor.ExecuteNonQuery(@"PRINT 'Normalization - Release: Populating column'


UPDATE release SET
    [LastModified] = COALESCE(NULLIF(json.[LastModified], '1900-01-01'), '0001-01-01')
FROM [dbo].[Release] AS release
OUTER APPLY OPENJSON(COALESCE(NULLIF(release.[JSON], ''), '{}')) WITH (
    [LastModified] DATETIMEOFFSET(7) '$.LastModified'
) AS json");
            commandExecutor.ExecuteNonQuery(@"PRINT 'Normalization - Release: Setting column to non-nullable'

ALTER TABLE [dbo].[Release] ALTER COLUMN [LastModified] datetimeoffset(7) NOT NULL;");
        }
    }
}
