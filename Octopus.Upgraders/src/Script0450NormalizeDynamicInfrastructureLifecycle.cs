/*
 * Moves the DynamicInfrastructureLifecycle JSON document into typed columns, including three
 * Settings values flattened with a Settings_ prefix. Two validation batches check the JSON types
 * of top-level and Settings properties. Then the columns are added nullable, filled in one UPDATE,
 * the required ones made NOT NULL, and the JSON column dropped. Each batch relies on the ones
 * before it having succeeded.
 */
using System;
using DbUp.Engine.Output;
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;

namespace Octopus.Upgraders.UpgradeScripts;

public class Script0450NormalizeDynamicInfrastructureLifecycle : UpgradeScript
{
    /// <summary>
    /// Left empty, so this step makes no change to an export set.
    /// </summary>
    public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
    {
    }

    public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
    {
        // Each CASE returns a type only on the row whose key matches, so other keys give NULL and
        // never fail the NOT IN test; a missing property therefore passes. DeploymentTargetId and
        // UnhealthyCheckCount allow no null (type 0), while LastCheckQueuedTime does. Example:
        // "UnhealthyCheckCount": "3" has type 1 and raises error 51000.
        commandExecutor.ExecuteNonQuery("""
                                        PRINT(N'Normalization - DynamicInfrastructureLifecycle: Validating top-level properties')

                                        IF EXISTS (
                                            SELECT [JSON].*
                                            FROM [dbo].[DynamicInfrastructureLifecycle]
                                            CROSS APPLY (
                                                SELECT
                                                    (CASE WHEN [key] = N'DeploymentTargetId' THEN ([type]) END) AS DeploymentTargetIdType,
                                                    (CASE WHEN [key] = N'Name' THEN ([type]) END) AS NameType,
                                                    (CASE WHEN [key] = N'LastCheckQueuedTime' THEN ([type]) END) AS LastCheckQueuedTimeType,
                                                    (CASE WHEN [key] = N'UnhealthyCheckCount' THEN ([type]) END) AS UnhealthyCheckCountType
                                                FROM OPENJSON([JSON])) AS [JSON]
                                            WHERE
                                                DeploymentTargetIdType NOT IN (1) OR -- Must be a string (1) since it's an ID
                                                NameType NOT IN (1, 2, 3) OR -- Nevermore handles string (1), number (2) or boolean (3) just fine, converting them to strings.
                                                LastCheckQueuedTimeType NOT IN (1, 0) OR -- DateTimeOffset is a string (1) or null (0)
                                                UnhealthyCheckCountType NOT IN (2)) -- Must be a number (2)
                                        BEGIN
                                            THROW 51000, 'Unable to migrate DynamicInfrastructureLifecycle. One or more properties were of an unexpected type.', 1;
                                        END
                                        """);

        // Applies the same check to the properties of the Settings object. When Settings is null
        // or absent, OPENJSON at that path returns no rows and the check passes, which leaves the
        // three Settings_ columns NULL after the UPDATE below. All three Settings properties
        // accept null, matching the nullable columns they fill.
        commandExecutor.ExecuteNonQuery("""
                                        PRINT(N'Normalization - DynamicInfrastructureLifecycle: Validating Settings properties')

                                        IF EXISTS (
                                            SELECT [JSON].*
                                            FROM [dbo].[DynamicInfrastructureLifecycle]
                                            CROSS APPLY (
                                                SELECT
                                                    (CASE WHEN [key] = N'HealthyCheckInterval' THEN ([type]) END) AS HealthyCheckIntervalType,
                                                    (CASE WHEN [key] = N'UnhealthyCheckInterval' THEN ([type]) END) AS UnhealthyCheckIntervalType,
                                                    (CASE WHEN [key] = N'MaxUnhealthyCount' THEN ([type]) END) AS MaxUnhealthyCountType
                                                FROM OPENJSON([JSON], '$.Settings')) AS [JSON]
                                            WHERE
                                                HealthyCheckIntervalType NOT IN (1, 0) OR -- Must be a string or null since this is a representation of a TimeSpan
                                                UnhealthyCheckIntervalType NOT IN (1, 0) OR-- Must be a string or null since this is a representation of a TimeSpan
                                                MaxUnhealthyCountType NOT IN (2, 0)) -- Number or null
                                        BEGIN
                                            THROW 51000, 'Unable to migrate DynamicInfrastructureLifecycle. One or more properties were of an unexpected type.', 1;
                                        END
                                        """);

        // LastCheckQueuedTime and the Settings_ columns stay nullable for good; only
        // DeploymentTargetId, Name and UnhealthyCheckCount are tightened in the clean-up batch.
        commandExecutor.ExecuteNonQuery("""
                                        PRINT 'Normalization - DynamicInfrastructureLifecycle: Adding new columns to table'

                                        ALTER TABLE [dbo].[DynamicInfrastructureLifecycle] ADD
                                            [DeploymentTargetId] NVARCHAR(50) NULL, -- Set to non-nullable later
                                            [Name] NVARCHAR(200) NULL, -- Set to non-nullable later
                                            [LastCheckQueuedTime] [DATETIMEOFFSET](7) NULL,
                                            [UnhealthyCheckCount] INT NULL, -- Set to non-nullable later
                                            [Settings_HealthyCheckInterval] NVARCHAR(MAX) NULL,
                                            [Settings_UnhealthyCheckInterval] NVARCHAR(MAX) NULL,
                                            [Settings_MaxUnhealthyCount] INT NULL;
                                        """);

        // A single UPDATE reads every value through OPENJSON WITH, where the nested paths under
        // $.Settings map to the Settings_ columns. The WITH types convert the values:
        // LastCheckQueuedTime is parsed from its string into DATETIMEOFFSET(7), the counts become
        // INT, and the TimeSpan values stay as text, such as "00:05:00". A Name stored as a number
        // or boolean comes back as its text, so true becomes 'true'. OUTER APPLY keeps rows whose
        // JSON yields nothing, with every new column NULL.
        commandExecutor.ExecuteNonQuery("""
                                        PRINT 'Normalization - DynamicInfrastructureLifecycle: Populating new columns from JSON column'

                                        UPDATE [dbo].[DynamicInfrastructureLifecycle]
                                        SET
                                            [DeploymentTargetId] = json.[DeploymentTargetId],
                                            [Name] = json.[Name],
                                            [LastCheckQueuedTime] = json.[LastCheckQueuedTime],
                                            [UnhealthyCheckCount] = json.[UnhealthyCheckCount],
                                            [Settings_HealthyCheckInterval] = json.[Settings_HealthyCheckInterval],
                                            [Settings_UnhealthyCheckInterval] = json.[Settings_UnhealthyCheckInterval],
                                            [Settings_MaxUnhealthyCount] = json.[Settings_MaxUnhealthyCount]
                                        FROM [dbo].[DynamicInfrastructureLifecycle]
                                        OUTER APPLY OPENJSON([JSON], '$') WITH (
                                            [DeploymentTargetId] NVARCHAR(MAX) '$.DeploymentTargetId',
                                            [Name] NVARCHAR(MAX) '$.Name',
                                            [LastCheckQueuedTime] [DATETIMEOFFSET](7) '$.LastCheckQueuedTime',
                                            [UnhealthyCheckCount] INT '$.UnhealthyCheckCount',
                                            [Settings_HealthyCheckInterval] NVARCHAR(MAX) '$.Settings.HealthyCheckInterval',
                                            [Settings_UnhealthyCheckInterval] NVARCHAR(MAX) '$.Settings.UnhealthyCheckInterval',
                                            [Settings_MaxUnhealthyCount] INT '$.Settings.MaxUnhealthyCount'
                                        ) AS json
                                        """);

        // Fails if any row still has a NULL DeploymentTargetId, Name or UnhealthyCheckCount, for
        // example one whose JSON lacked the property. The JSON column is dropped only after that,
        // once all its data has been copied.
        commandExecutor.ExecuteNonQuery("""
                                        PRINT 'Normalization - DynamicInfrastructureLifecycle: Cleaning up'

                                        ALTER TABLE [dbo].[DynamicInfrastructureLifecycle] ALTER COLUMN [DeploymentTargetId] NVARCHAR(50) NOT NULL;
                                        ALTER TABLE [dbo].[DynamicInfrastructureLifecycle] ALTER COLUMN [Name] NVARCHAR(200) NOT NULL;
                                        ALTER TABLE [dbo].[DynamicInfrastructureLifecycle] ALTER COLUMN [UnhealthyCheckCount] INT NOT NULL;
                                        ALTER TABLE [dbo].[DynamicInfrastructureLifecycle] DROP COLUMN [JSON];
                                        """);
    }
}
