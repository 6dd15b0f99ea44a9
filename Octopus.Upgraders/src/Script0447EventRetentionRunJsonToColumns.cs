/*
 * Moves NextRunTime and RunResult out of EventRetentionRun's JSON into typed columns. It validates
 * the JSON first, then adds the columns as nullable and copies the values, and finally makes
 * NextRunTime NOT NULL and drops the JSON. RunResult stays nullable.
 */
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;
using DbUp.Engine.Output;

namespace Octopus.Upgraders.UpgradeScripts
{
    public class Script0447EventRetentionRunJsonToColumns : UpgradeScript
    {
        public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
        {
        }

        public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
        {
            // Each property row sets only its own CASE column, and NULL NOT IN (...) is never
            // true, so only these two keys are tested. A number, boolean, array or object in
            // either key throws error 51000 before any column changes.
            commandExecutor.ExecuteNonQuery(@"PRINT(N'Normalization - EventRetentionRun: Validating top-level properties')
IF EXISTS (
    SELECT [JSON].*
    FROM [dbo].[EventRetentionRun]
    CROSS APPLY (
        SELECT
            (CASE WHEN [key] = N'NextRunTime' THEN ([type]) END) AS NextRunTime,
            (CASE WHEN [key] = N'RunResult' THEN ([type]) END) AS RunResult
        FROM OPENJSON([JSON])) AS [JSON]
    WHERE
        NextRunTime NOT IN (1, 0) OR -- NextRuntime must be a string(1) so a DateTimeOffset can be deserialised. Null(0) is also fine as it converts to MinValue
        RunResult NOT IN (1, 0) -- RunResult must be a string(1) or null(0)
    )
BEGIN
    THROW 51000, 'Unable to migrate EventRetentionRun. One or more properties were of an unexpected type.', 1;
END");

            commandExecutor.ExecuteNonQuery(@"PRINT 'Normalization - EventRetentionRun: Adding new columns'

ALTER TABLE [dbo].[EventRetentionRun] ADD
    [NextRunTime] DATETIMEOFFSET(7) NULL, -- set to non-null later
    [RunResult] NVARCHAR(50) NULL -- Holds a programmatic enum value");

            // Empty or NULL JSON becomes an empty object, so every row is updated. A NextRunTime
            // that is missing, null or equal to the first fixed timestamp becomes the lowest
            // datetimeoffset value; other values are kept. An empty RunResult becomes NULL.
            commandExecutor.ExecuteNonQuery(@"PRINT 'Normalization - EventRetentionRun: Populating new columns from JSON column'

UPDATE [dbo].[EventRetentionRun]
SET
    [NextRunTime] = COALESCE(NULLIF(json.[NextRunTime], '1900-01-01'), '0001-01-01'),
    [RunResult] = NULLIF(json.[RunResult], '')
FROM [dbo].[EventRetentionRun]
OUTER APPLY OPENJSON(COALESCE(NULLIF([JSON], ''), '{}')) WITH (
    [NextRunTime] DATETIMEOFFSET(7) '$.NextRunTime',
    [RunResult] NVARCHAR(MAX) '$.RunResult'
) AS json");

            // The NOT NULL change works because the update above gave every row a NextRunTime.
            commandExecutor.ExecuteNonQuery(@"PRINT 'Normalization - EventRetentionRun: Cleaning up'

ALTER TABLE [dbo].[EventRetentionRun] ALTER COLUMN [NextRunTime] DATETIMEOFFSET(7) NOT NULL;
ALTER TABLE [dbo].[EventRetentionRun] DROP COLUMN [JSON];");
        }
    }
}
