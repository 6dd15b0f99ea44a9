/*
 * Flattens the JSON column of DeprovisionDynamicEnvironmentTask into real columns. Two validation
 * batches first reject any row whose JSON holds values that cannot fit the new columns. Then
 * EnvironmentId and ProjectIdsToDeprovision are added as nullable columns, filled from the JSON,
 * made NOT NULL, and the JSON column is dropped. Each step is a separate ExecuteNonQuery call, and
 * each later step assumes the earlier ones have run.
 */
using System;
using DbUp.Engine.Output;
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;

namespace Octopus.Upgraders.UpgradeScripts;

public class Script0449NormalizeDeprovisionDynamicEnvironmentTask : UpgradeScript
{
    /// <summary>
    /// Left empty, so this step makes no change to an export set.
    /// </summary>
    public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
    {
    }

    public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
    {
        // OPENJSON without a schema yields one row per top-level property, and each CASE gives
        // that row's JSON type only when its key matches, otherwise NULL. NULL NOT IN (...) is
        // unknown, so rows for other keys never trip the check. A row with no EnvironmentId key
        // passes here and is only caught when the column is made NOT NULL. Example: an
        // EnvironmentId holding an object has type 5 and raises error 51000.
        commandExecutor.ExecuteNonQuery("""
                                        PRINT(N'Normalization - DeprovisionDynamicEnvironmentTask: Validating top-level properties')

                                        IF EXISTS (
                                            SELECT [JSON].*
                                            FROM [dbo].[DeprovisionDynamicEnvironmentTask]
                                            CROSS APPLY (
                                                SELECT
                                                    (CASE WHEN [key] = N'EnvironmentId' THEN ([type]) END) AS EnvironmentIdType,
                                                    (CASE WHEN [key] = N'ProjectIdsToDeprovision' THEN ([type]) END) AS ProjectIdsToDeprovisionType
                                                FROM OPENJSON([JSON])) AS [JSON]
                                            WHERE
                                                EnvironmentIdType NOT IN (1, 2, 3) OR -- Nevermore handles string (1), number (2) or boolean (3) just fine, converting them to strings.
                                                ProjectIdsToDeprovisionType NOT IN (4, 0)) -- Type 4 is array, 0 is null; null is treated as an empty array.
                                        BEGIN
                                            THROW 51000, 'Unable to migrate DeprovisionDynamicEnvironmentTask. One or more properties were of an unexpected type.', 1;
                                        END
                                        """);

        // Checks each element of the ProjectIdsToDeprovision array; when the property is null or
        // absent, OPENJSON at that path returns no rows, so nothing is checked. A JSON null
        // element has a NULL value, and nested arrays or objects (types 4 and 5) fail the type
        // test. Example: a 51-character id is 102 bytes and is rejected, while a 50-character one
        // (100 bytes) passes.
        commandExecutor.ExecuteNonQuery("""
                                        PRINT(N'Normalization - DeprovisionDynamicEnvironmentTask: Validating ProjectId values')

                                        IF EXISTS (
                                            SELECT [JSON].*
                                            FROM [dbo].[DeprovisionDynamicEnvironmentTask]
                                            CROSS APPLY (SELECT * FROM OPENJSON([JSON], '$.ProjectIdsToDeprovision')) AS [JSON]
                                            WHERE
                                                [JSON].[value] IS NULL OR
                                                [JSON].[type] NOT IN (1, 2, 3) OR -- Nevermore handles string (1), number (2) or boolean (3) just fine, converting them to strings.
                                                DATALENGTH([JSON].[value]) > 100) -- Note: NVARCHAR(50) means 50 byte pairs, thus 100 bytes = 50 byte pairs
                                        BEGIN
                                            THROW 51000, 'Unable to migrate DeprovisionDynamicEnvironmentTask. One or more ProjectId was null, was an unexpected type, or was too long.', 1;
                                        END
                                        """);

        // The columns start nullable because existing rows have no value to put in them until the
        // JSON is read below.
        commandExecutor.ExecuteNonQuery("""
                                        PRINT 'Normalization - DeprovisionDynamicEnvironmentTask: Adding new columns to DeprovisionDynamicEnvironmentTask table'

                                        ALTER TABLE [dbo].[DeprovisionDynamicEnvironmentTask] ADD
                                            [EnvironmentId] NVARCHAR(50) NULL, -- Set to non-nullable later
                                            [ProjectIdsToDeprovision] NVARCHAR(MAX) NULL; -- Set to non-nullable later
                                        """);

        // OUTER APPLY keeps every row even when the JSON yields nothing, leaving EnvironmentId
        // NULL there. Reading as NVARCHAR(MAX) turns a number or boolean into its text, so 42 is
        // stored as '42' and true as 'true'.
        commandExecutor.ExecuteNonQuery("""
                                        PRINT 'Normalization - DeprovisionDynamicEnvironmentTask: Populating EnvironmentId column'

                                        UPDATE [dbo].[DeprovisionDynamicEnvironmentTask]
                                        SET
                                            [EnvironmentId] = json.[EnvironmentId]
                                        FROM [dbo].[DeprovisionDynamicEnvironmentTask]
                                        OUTER APPLY OPENJSON([JSON], '$') WITH (
                                            [EnvironmentId] NVARCHAR(MAX) '$.EnvironmentId'
                                        ) AS json
                                        """);

        // Without a schema, OPENJSON's value column holds the array as JSON text, so
        // ["Projects-1"] is stored as that string, and a JSON null becomes '[]' through COALESCE.
        // The WHERE on the key skips rows that have no ProjectIdsToDeprovision property at all,
        // which is why the second UPDATE fills the remaining NULLs with '[]'.
        commandExecutor.ExecuteNonQuery("""
                                        PRINT 'Normalization - DeprovisionDynamicEnvironmentTask: Populating ProjectIdsToDeprovision column'

                                        UPDATE [dbo].[DeprovisionDynamicEnvironmentTask]
                                        SET
                                            [ProjectIdsToDeprovision] = COALESCE([json].[value], '[]')
                                        FROM [dbo].[DeprovisionDynamicEnvironmentTask]
                                        OUTER APPLY OPENJSON([JSON], '$') [json]
                                        WHERE [json].[key] = 'ProjectIdsToDeprovision'

                                        UPDATE [dbo].[DeprovisionDynamicEnvironmentTask]
                                        SET [ProjectIdsToDeprovision] = '[]'
                                        WHERE [ProjectIdsToDeprovision] IS NULL
                                        """);

        // Runs last: the NOT NULL changes fail if any row was left NULL above, and the JSON column
        // is dropped only once both values have been copied out of it.
        commandExecutor.ExecuteNonQuery("""
                                        PRINT 'Normalization - DeprovisionDynamicEnvironmentTask: Cleaning up'

                                        ALTER TABLE [dbo].[DeprovisionDynamicEnvironmentTask] ALTER COLUMN [EnvironmentId] NVARCHAR(50) NOT NULL;
                                        ALTER TABLE [dbo].[DeprovisionDynamicEnvironmentTask] ALTER COLUMN [ProjectIdsToDeprovision] NVARCHAR(MAX) NOT NULL;
                                        ALTER TABLE [dbo].[DeprovisionDynamicEnvironmentTask] DROP COLUMN [JSON];
                                        """);
    }
}
