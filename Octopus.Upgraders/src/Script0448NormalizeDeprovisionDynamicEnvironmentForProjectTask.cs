/*
 * Moves EnvironmentId and ProjectId of DeprovisionDynamicEnvironmentForProjectTask out of its JSON
 * into required columns. It validates the JSON first, then adds the columns as nullable and fills
 * them with strict JSON paths. Last, it makes both columns NOT NULL and drops the JSON.
 */
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;
using DbUp.Engine.Output;

namespace Octopus.Upgraders.UpgradeScripts
{
    public class Script0448NormalizeDeprovisionDynamicEnvironmentForProjectTask: UpgradeScript
    {
        public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
        {
        }

        public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
        {
            // Unlike the nullable migrations, null (0) is not accepted here, because both columns
            // become NOT NULL. Each property row sets only its own CASE column, and NULL NOT IN
            // (...) is never true, so other keys are never tested. An array or object in either
            // key throws error 51000.
            commandExecutor.ExecuteNonQuery(@"PRINT(N'Normalization - DeprovisionDynamicEnvironmentForProjectTask: Validating top-level properties')

IF EXISTS (
    SELECT [JSON].*
    FROM [dbo].[DeprovisionDynamicEnvironmentForProjectTask]
    CROSS APPLY (
        SELECT
            (CASE WHEN [key] = N'EnvironmentId' THEN ([type]) END) AS EnvironmentIdType,
            (CASE WHEN [key] = N'ProjectId' THEN ([type]) END) AS ProjectIdType
        FROM OPENJSON([JSON])) AS [JSON]
    WHERE
        -- Nevermore handles string (1), number (2) or boolean (3) just fine, converting them to strings.
        EnvironmentIdType NOT IN (1, 2, 3) OR 
        ProjectIdType NOT IN (1, 2, 3))
BEGIN
    THROW 51000, 'Unable to migrate DeprovisionDynamicEnvironmentForProjectTask. One or more properties were of an unexpected type.', 1;
END");

            // The columns start nullable because existing rows have no values until the next step
            // fills them.
            commandExecutor.ExecuteNonQuery(@"PRINT 'Normalization - DeprovisionDynamicEnvironmentForProjectTask: Adding new columns to table'

ALTER TABLE [dbo].[DeprovisionDynamicEnvironmentForProjectTask] ADD
    -- Set to non-nullable later
    [EnvironmentId] NVARCHAR(50) NULL,
    [ProjectId] NVARCHAR(50) NULL ");

            // With strict paths, OPENJSON raises an error when either property is missing, so the
            // upgrade stops here rather than storing NULL. Number and boolean values are stored as
            // text.
            commandExecutor.ExecuteNonQuery(@"PRINT 'Normalization - DeprovisionDynamicEnvironmentForProjectTask: Populating Columns'

UPDATE t SET
    [EnvironmentId] = json.[EnvironmentId],
    [ProjectId] = json.[ProjectId]
FROM [dbo].[DeprovisionDynamicEnvironmentForProjectTask] AS t
OUTER APPLY OPENJSON(t.[JSON], 'strict $') WITH (
    [EnvironmentId] NVARCHAR(MAX) 'strict $.EnvironmentId',
    [ProjectId] NVARCHAR(MAX) 'strict $.ProjectId'
) AS json");

            // After the check and the strict copy, neither column can hold NULL, which the NOT
            // NULL change requires. The JSON column is dropped last, after its values have been
            // copied.
            commandExecutor.ExecuteNonQuery(@"PRINT 'Normalization - DeprovisionDynamicEnvironmentForProjectTask: Cleaning up'

ALTER TABLE [dbo].[DeprovisionDynamicEnvironmentForProjectTask] ALTER COLUMN [EnvironmentId] NVARCHAR(50) NOT NULL;
ALTER TABLE [dbo].[DeprovisionDynamicEnvironmentForProjectTask] ALTER COLUMN [ProjectId] NVARCHAR(50) NOT NULL;
ALTER TABLE [dbo].[DeprovisionDynamicEnvironmentForProjectTask] DROP COLUMN [JSON];");
        }
    }
}
