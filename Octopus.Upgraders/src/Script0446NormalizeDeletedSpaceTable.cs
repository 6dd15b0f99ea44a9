/*
 * Moves two logo properties of DeletedSpace out of its JSON column into nullable columns. It
 * checks the JSON first, then adds the columns, copies the values across and drops the JSON. The
 * check runs first so that a bad value stops the script before the schema changes.
 */
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;
using DbUp.Engine.Output;

namespace Octopus.Upgraders.UpgradeScripts
{
    public class Script0446NormalizeDeletedSpaceTable : UpgradeScript
    {
        public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
        {
        }

        public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
        {
            // OPENJSON yields one row per property, and only the CASE for that row's own key is
            // set. For other keys the CASE gives NULL, and NULL NOT IN (...) is never true, so
            // only the two named properties are tested. An array (4) or object (5) in either
            // property throws error 51000 before any column is added.
            commandExecutor.ExecuteNonQuery(@"PRINT(N'Normalization - DeletedSpace: Validating top-level properties')

IF EXISTS (
    SELECT [JSON].*
    FROM [dbo].[DeletedSpace]
    CROSS APPLY (
        SELECT
            (CASE WHEN [key] = N'LogoAttachmentKey' THEN ([type]) END) AS LogoAttachmentKeyType,
            (CASE WHEN [key] = N'LogoAttachmentMimeType' THEN ([type]) END) AS LogoAttachmentMimeTypeType
        FROM OPENJSON([JSON])) AS [JSON]
    WHERE
        LogoAttachmentKeyType NOT IN (1, 2, 3, 0) OR -- Nevermore handles string (1), number (2) or boolean (3) just fine, converting them to strings. Column is nullable so null (0) or missing is fine too
        LogoAttachmentMimeTypeType NOT IN (1, 2, 3, 0)
    )
BEGIN
    THROW 51000, 'Unable to migrate DeletedSpace. One or more properties were of an unexpected type.', 1;
END");

            commandExecutor.ExecuteNonQuery(@"PRINT 'Normalization - DeletedSpace: Adding new columns to DeletedSpace table'

ALTER TABLE [dbo].[DeletedSpace] ADD
    [LogoAttachmentKey] NVARCHAR(MAX) NULL, -- Does not need to be MAX, but we didn't determine an upper bound. Could be improved later
    [LogoAttachmentMimeType] NVARCHAR(MAX) NULL -- As above, does not need to be MAX");

            // OUTER APPLY keeps rows whose JSON is NULL; both columns stay NULL for those rows.
            // Number and boolean values are stored as text.
            commandExecutor.ExecuteNonQuery(@"PRINT 'Normalization - DeletedSpace: Populating new columns from JSON column'

UPDATE [dbo].[DeletedSpace]
SET
    [LogoAttachmentKey] = json.[LogoAttachmentKey],
    [LogoAttachmentMimeType] = json.[LogoAttachmentMimeType]
FROM [dbo].[DeletedSpace]
OUTER APPLY OPENJSON([JSON], '$') WITH (
    [LogoAttachmentKey] NVARCHAR(MAX) '$.LogoAttachmentKey',
    [LogoAttachmentMimeType] NVARCHAR(MAX) '$.LogoAttachmentMimeType'
) AS json");

            // The JSON column is dropped only after its values have been copied into the new
            // columns.
            commandExecutor.ExecuteNonQuery(@"PRINT 'Normalization - DeletedSpace: Cleaning up'

ALTER TABLE [dbo].[DeletedSpace] DROP COLUMN [JSON];");
        }
    }
}
