/*
 * Moves Purpose and ApiKeyHint out of ApiKey's JSON column into NOT NULL string columns and adds
 * LastModified. Validation runs first and throws error 51000 if either property holds an array or
 * object. The columns are then added as nullable, filled, and set NOT NULL, and JSON is dropped
 * last.
 */
using System;
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;
using DbUp.Engine.Output;

namespace Octopus.Upgraders.UpgradeScripts
{
    public class Script0442NormalizeApiKeyTable : UpgradeScript
    {
        public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
        {
        }
        
        public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
        {
            // Each CASE leaves other keys' columns NULL, and NULL IN (4, 5) is never true, so only
            // a present array or object fails; a NULL or empty JSON column becomes {} and yields
            // no rows.
            commandExecutor.ExecuteNonQuery(@"PRINT(N'Normalization - ApiKey: Validating properties')

IF EXISTS (
    SELECT [JSON].*
    FROM [dbo].[ApiKey]
    CROSS APPLY (
        SELECT
            (CASE WHEN [key] = N'Purpose' THEN ([type]) END) AS PurposeType,
            (CASE WHEN [key] = N'ApiKeyHint' THEN ([type]) END) AS ApiKeyHintType
        FROM OPENJSON(COALESCE(NULLIF([JSON], ''), '{}'))) AS [JSON]
    WHERE 
        -- Type 4 is array, type 5 is object. We will cast/coalesce other types to string
        PurposeType IN (4, 5) OR 
        ApiKeyHintType IN (4, 5))
BEGIN
    THROW 51000, 'Unable to migrate ApiKeys. One or more properties were of an unexpected type.', 1;
END");

            commandExecutor.ExecuteNonQuery(@"PRINT 'Normalization - ApiKey: Adding new columns to ApiKey table'

ALTER TABLE [dbo].[ApiKey] ADD
    [Purpose] NVARCHAR(MAX) NULL, -- Set to non-nullable later
    [ApiKeyHint] NVARCHAR(MAX) NULL, -- Set to non-nullable later 
    [LastModified] [datetimeoffset](7) NULL; -- Set to non-nullable later");

            // WITH reads each scalar as NVARCHAR, so the number 5 is stored as the text 5; a
            // missing or null property becomes an empty string, which lets the NOT NULL change
            // below succeed.
            commandExecutor.ExecuteNonQuery(@"PRINT 'Normalization - ApiKey: Populating new columns from JSON column'

UPDATE ak
SET
    [Purpose] = COALESCE(json.[Purpose], ''),
    [ApiKeyHint] = COALESCE(json.[ApiKeyHint], ''),
    [LastModified] = '0001-01-01 00:00:00'
FROM [dbo].[ApiKey] AS ak
OUTER APPLY OPENJSON(COALESCE(NULLIF(ak.[JSON], ''), '{}')) WITH (
    [Purpose] NVARCHAR(MAX) '$.Purpose',
    [ApiKeyHint] NVARCHAR(MAX) '$.ApiKeyHint'
) AS json;");

            commandExecutor.ExecuteNonQuery(@"PRINT 'Normalization - ApiKey: Cleaning up'

ALTER TABLE [dbo].[ApiKey] ALTER COLUMN [Purpose] NVARCHAR(MAX) NOT NULL;
ALTER TABLE [dbo].[ApiKey] ALTER COLUMN [ApiKeyHint] NVARCHAR(MAX) NOT NULL;
ALTER TABLE [dbo].[ApiKey] ALTER COLUMN [LastModified] datetimeoffset(7) NOT NULL;
ALTER TABLE [dbo].[ApiKey] DROP COLUMN [JSON];");
        }
    }
}
