/*
 * Moves tenant data out of the JSON document column into typed columns on Tenant and into two new
 * child tables, TenantProjectEnvironments and TenantTag. UpgradeSql sends a fixed sequence of
 * separate commands: four validation passes that THROW error 51000 on an unexpected JSON type,
 * then the schema additions, then the data copies, then the step that sets NOT NULL and drops
 * JSON, ProjectIds and TenantTags. All validation comes before any ALTER. The drop must stay last
 * because every copy step reads the old columns.
 */
using System;
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;
using DbUp.Engine.Output;

namespace Octopus.Upgraders.UpgradeScripts
{
    public class Script0440NormalizeTenantTable : UpgradeScript
    {
        public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
        {
        }
        
        public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
        {
            // OPENJSON yields one row per top-level key, and each CASE fills only the column for
            // that key, leaving the others NULL. NULL with NOT IN or != is unknown rather than
            // true, so rows for other keys and missing properties never match; only a present
            // property of a disallowed type does. Example: {"LastModified": 5} gives
            // LastModifiedType 2, which is != 1, so the script throws.
            commandExecutor.ExecuteNonQuery(@"PRINT(N'Normalization - Tenant: Validating top-level properties')

IF EXISTS (
    SELECT [JSON].*
    FROM [dbo].[Tenant]
    CROSS APPLY (
        SELECT
            (CASE WHEN [key] = N'ProjectEnvironments' THEN ([type]) END) AS ProjectEnvironmentsType,
            (CASE WHEN [key] = N'LastModified' THEN ([type]) END) AS LastModifiedType,
            (CASE WHEN [key] = N'Description' THEN ([type]) END) AS DescriptionType,
            (CASE WHEN [key] = N'LogoAttachmentKey' THEN ([type]) END) AS LogoAttachmentKeyType,
            (CASE WHEN [key] = N'LogoAttachmentMimeType' THEN ([type]) END) AS LogoAttachmentMimeTypeType,
            (CASE WHEN [key] = N'Icon' THEN ([type]) END) AS IconType
        FROM OPENJSON([JSON])) AS [JSON]
    WHERE
        ProjectEnvironmentsType NOT IN (5, 0) OR -- Type 5 is object, type 0 is null (null or missing property are both treated as an empty object pre-migration so we need to preserve that)
        LastModifiedType != 1 OR -- Anything other than a string is not allowed, including explicit null. A missing value is allowed, defaulting to the minimum DateTimeOffset value
        DescriptionType NOT IN (1, 2, 3, 0) OR -- Nevermore handles string (1), number (2) or boolean (3) just fine, converting them to strings. We allow nulls (0) or missing properties too, converting them to empty strings
        LogoAttachmentKeyType NOT IN (1, 2, 3, 0) OR -- Nevermore handles string (1), number (2) or boolean (3) just fine, converting them to strings. Column is nullable so null (0) or missing is fine too
        LogoAttachmentMimeTypeType NOT IN (1, 2, 3, 0) OR -- Nevermore handles string (1), number (2) or boolean (3) just fine, converting them to strings. Column is nullable so null (0) or missing is fine too
        IconType NOT IN (5, 0)) -- Type 5 is object. Column is nullable so null (0) or missing is fine too
BEGIN
    THROW 51000, 'Unable to migrate Tenants. One or more properties were of an unexpected type.', 1;
END");

            // Same pattern, but OPENJSON starts at the Icon object so its own keys are checked; a
            // tenant whose Icon is missing contributes no rows and passes.
            commandExecutor.ExecuteNonQuery(@"PRINT(N'Normalization - Tenant: Validating Icon properties')

IF EXISTS (
    SELECT [JSON].*
    FROM [dbo].[Tenant]
    CROSS APPLY (
        SELECT
            (CASE WHEN [key] = N'IconId' THEN ([type]) END) AS IconIdType,
            (CASE WHEN [key] = N'IconColor' THEN ([type]) END) AS IconColorType
        FROM OPENJSON([JSON], '$.Icon')) AS [JSON]
    WHERE
        IconIdType NOT IN (1, 2, 3, 0) OR -- Nevermore handles string (1), number (2) or boolean (3) just fine, converting them to strings. Null (0) or missing is fine too, we deal with them later on
        IconColorType NOT IN (1, 2, 3, 0))
BEGIN
    THROW 51000, 'Unable to migrate Tenants. One or more properties were of an unexpected type.', 1;
END");

            // Each key of ProjectEnvironments is a project, and its value must be an array of
            // environment ids or null; anything else throws before the copy below reads it.
            commandExecutor.ExecuteNonQuery(@"PRINT(N'Normalization - Tenant: Validating ProjectEnvironments Array Type')

IF EXISTS (
    SELECT [JSON].*
    FROM [dbo].[Tenant]
    CROSS APPLY OPENJSON([JSON], '$.ProjectEnvironments') AS [JSON]
    WHERE
        [JSON].[type] NOT IN (4, 0)) -- Type 4 is array, 0 is null; null is treated as an empty array.
BEGIN
    THROW 51000, 'Unable to migrate Tenants. One or more properties were of an unexpected type.', 1;
END");

            // The inner OPENJSON walks every element of every project's array, so a single
            // non-string id in any tenant, such as the number 7 (type 2), aborts the migration.
            commandExecutor.ExecuteNonQuery(@"PRINT(N'Normalization - Tenant: Validating ProjectEnvironments Array Contents Type')

IF EXISTS (
    SELECT *
    FROM [dbo].[Tenant] t
    CROSS APPLY (
        SELECT [DeploymentEnvironmentId].[type]
        FROM OPENJSON(t.[JSON], '$.ProjectEnvironments') [ProjectEnvironments]
        CROSS APPLY OPENJSON([ProjectEnvironments].[value]) AS [DeploymentEnvironmentId]) [DeploymentEnvironmentIdTypes]
    WHERE [DeploymentEnvironmentIdTypes].[type] NOT IN (1, 0)) -- Type 1 is string, 0 is null; null is accepted whereas other types will throw
BEGIN
    THROW 51000, 'Unable to migrate Tenants. One or more properties were of an unexpected type.', 1;
END");

            // The new Tenant columns start nullable so the ALTER succeeds on a table that already
            // has rows; the cleanup step tightens Description and LastModified once every row has
            // a value. Both child tables cascade deletes from Tenant.
            commandExecutor.ExecuteNonQuery(@"PRINT 'Normalization - Tenant: Adding new columns to Tenant table, and creating TenantProjectEnvironment and TenantTag tables'

ALTER TABLE [dbo].[Tenant] ADD
    [Description] NVARCHAR(MAX) NULL, -- Set to non-nullable later
    [LogoAttachmentKey] NVARCHAR(MAX) NULL, -- Does not need to be MAX, but we didn't determine an upper bound. Could be improved later
    [LogoAttachmentMimeType] NVARCHAR(MAX) NULL, -- As above, does not need to be MAX
    [Icon_Id] NVARCHAR(MAX) NULL, -- As above, does not need to be MAX
    [Icon_Color] NVARCHAR(MAX) NULL, -- As above, does not need to be MAX
    [LastModified] [datetimeoffset](7) NULL; -- Set to non-nullable later

-- Note: We typically use singular names e.g. TenantProjectEnvironment, but because this carries an array in JSON, plural is more correct
CREATE TABLE [dbo].[TenantProjectEnvironments] (
    TenantId NVARCHAR(50) NOT NULL,
    ProjectId NVARCHAR(50) NOT NULL, -- Indexed, added after data insert
    DeploymentEnvironmentIds nvarchar(MAX) NOT NULL, -- contains an array as a json string

    CONSTRAINT PK_TenantProjectEnvironments PRIMARY KEY CLUSTERED ([TenantId], [ProjectId]),
    CONSTRAINT FK_TenantProjectEnvironments_TenantId FOREIGN KEY ([TenantId]) REFERENCES [dbo].[Tenant] ([Id]) ON DELETE CASCADE
    -- No foreign key to projects, we don't currently have any guarantee the project ID referenced exists
    -- TenantId is effectively indexed by virtue of being first in the primary key.
);

CREATE TABLE [dbo].[TenantTag] (
    TenantId NVARCHAR(50) NOT NULL,
    TagId NVARCHAR(110) NOT NULL, -- 50 for the TagSet ID, 50 for the Tag ID, 10 for some headroom. Indexed, added after data insert

    CONSTRAINT PK_TenantTag PRIMARY KEY CLUSTERED ([TenantId], [TagId]),
    CONSTRAINT FK_TenantTag_TenantId FOREIGN KEY ([TenantId]) REFERENCES [dbo].[Tenant] ([Id]) ON DELETE CASCADE
    -- TenantId is effectively indexed by virtue of being first in the primary key. 
);");

            // Runs as its own command so this UPDATE is compiled after the columns added above
            // exist. OUTER APPLY keeps every tenant, with NULLs for absent properties. Icon_Color
            // is set only when an icon id exists: an icon with no color gets #000000, while a
            // color without an id leaves Icon_Color NULL.
            commandExecutor.ExecuteNonQuery(@"PRINT 'Normalization - Tenant: Populating new columns from JSON column'

UPDATE [dbo].[Tenant]
SET
    [Description] = COALESCE(json.[Description], N''),
    [LogoAttachmentKey] = json.[LogoAttachmentKey],
    [LogoAttachmentMimeType] = json.[LogoAttachmentMimeType],
    [Icon_Id] = json.[Icon_Id],
    [Icon_Color] = CASE WHEN json.[Icon_Id] IS NOT NULL THEN COALESCE(json.[Icon_Color], N'#000000') END,
    -- LastModified minimum value only kicks in when the property is missing, earlier validation throws if it finds an explicit null
    [LastModified] = COALESCE(json.[LastModified], '0001-01-01 00:00:00')
FROM [dbo].[Tenant]
OUTER APPLY OPENJSON([JSON], '$') WITH (
    [Description] NVARCHAR(MAX) '$.Description',
    [LogoAttachmentKey] NVARCHAR(MAX) '$.LogoAttachmentKey',
    [LogoAttachmentMimeType] NVARCHAR(MAX) '$.LogoAttachmentMimeType',
    [Icon_Id] NVARCHAR(MAX) '$.Icon.Id',
    [Icon_Color] NVARCHAR(MAX) '$.Icon.Color',
    [LastModified] DATETIMEOFFSET(7) '$.LastModified'
) AS json");

            // The rank restarts for each key group and TOP 1 WITH TIES keeps every rank-1 row, so
            // one row per distinct key survives: the one with the highest RowNumber. Example: keys
            // Projects-1 (row 1) and projects-1 (row 3) share a group under a case-insensitive
            // collation; row 3 ranks 1, so its key and value are inserted. This keeps two rows
            // from having the same (TenantId, ProjectId) key. A null value becomes the JSON text
            // [] to satisfy NOT NULL.
            commandExecutor.ExecuteNonQuery(@"PRINT 'Normalization - Tenant: Populating TenantProjectEnvironments table from JSON column'

INSERT INTO [TenantProjectEnvironments]
SELECT t.[Id] AS TenantId, p.[key] AS ProjectId, COALESCE(p.value, '[]') AS DeploymentEnvironmentIds
    FROM [dbo].[Tenant] AS t
    CROSS APPLY (
        -- We are handling multiple dictionary keys here which are either identical, or differ by case.
        -- we partition by the key (using DB collation to group multiple-cased-versions together) then
        -- select the last row using ROW_NUMBER; This matches the old behaviour where Newtonsoft.json
        -- would pick the last value where a key was duplicated (Yes, you can have the same key twice in a JSON object)
        SELECT TOP 1 WITH TIES
            [JSON].[key], [JSON].[value]
        FROM (
            SELECT [key], [value], ROW_NUMBER() OVER (ORDER BY (SELECT NULL)) AS [RowNumber]
            FROM OPENJSON(t.[JSON], '$.ProjectEnvironments')) [JSON]
        ORDER BY ROW_NUMBER() OVER (PARTITION BY [JSON].[key] COLLATE database_default ORDER BY [JSON].[RowNumber] DESC)
    ) AS p;

CREATE INDEX IX_TenantProjectEnvironments_ProjectId ON [dbo].[TenantProjectEnvironments] ([ProjectId]);");

            // STRING_SPLIT turns the pipe-delimited TenantTags text into rows. Empty pieces from
            // leading, trailing or doubled pipes are dropped, and DISTINCT removes repeats that
            // would break the (TenantId, TagId) primary key. Example: |A/1||A/1| yields one row,
            // A/1.
            commandExecutor.ExecuteNonQuery(@"PRINT 'Normalization - Tenant: Populating TenantTag table from TenantTags column'

INSERT INTO [dbo].[TenantTag] ([TenantId], [TagId])
SELECT DISTINCT [Id], value FROM [dbo].[Tenant]
CROSS APPLY STRING_SPLIT([TenantTags], '|')
WHERE value <> '';

CREATE INDEX IX_TenantTag_TagId ON [dbo].[TenantTag] ([TagId]);");

            // NOT NULL can be applied only because the UPDATE above coalesces Description and
            // LastModified for every row.
            commandExecutor.ExecuteNonQuery(@"PRINT 'Normalization - Tenant: Cleaning up'

ALTER TABLE [dbo].[Tenant] ALTER COLUMN [Description] NVARCHAR(MAX) NOT NULL;
ALTER TABLE [dbo].[Tenant] ALTER COLUMN [LastModified] datetimeoffset(7) NOT NULL;
ALTER TABLE [dbo].[Tenant] DROP COLUMN [JSON], [ProjectIds], [TenantTags];");
        }
    }
}
