/*
 * Inserts a default runbook retention row into RetentionDefault for each space with no
 * 'RunbookRetention' row, using Strategy 'KeepLimited' with 100 items and leaving the package and
 * version columns NULL.
 */
using DbUp.Engine.Output;
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;

namespace Octopus.Upgraders.UpgradeScripts;

public class Script0580AddDefaultRunbookRetentionPolicy : UpgradeScript
{
    public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
    {
    }

    public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
    {
        log.LogInformation("Adding default runbook retention policy (100 runs) for all existing spaces");

        // Each Id is built from its space Id, so a space with Id Spaces-1 gets
        // 'RunbookRetentionDefault-Spaces-1'. The NOT EXISTS filter makes a rerun insert only for
        // spaces still missing the row, so the unique (RetentionType, SpaceId) constraint is not
        // hit. Only QuantityToKeep and RetentionUnit carry values, as the KeepLimited strategy
        // uses.
        commandExecutor.ExecuteNonQuery($@"
                INSERT INTO [dbo].[RetentionDefault] 
                (
                    [Id], 
                    [SpaceId], 
                    [RetentionType], 
                    [Name], 
                    [Strategy], 
                    [LastModified],
                    [QuantityToKeep],
                    [RetentionUnit],
                    [QuantityOfPackagesToKeep],
                    [QuantityOfVersionsToKeep],
                    [PackageUnit],
                    [VersionUnit]
                )
                SELECT 
                    CONCAT('RunbookRetentionDefault-', [Id]) AS [Id],
                    [Id] AS [SpaceId],
                    'RunbookRetention' AS [RetentionType],
                    'Default Runbook Retention Policy' AS [Name],
                    'KeepLimited' AS [Strategy],
                    SYSDATETIMEOFFSET() AS [LastModified],
                    100 AS [QuantityToKeep],
                    'Items' AS [RetentionUnit],
                    NULL AS [QuantityOfPackagesToKeep],
                    NULL AS [QuantityOfVersionsToKeep],
                    NULL AS [PackageUnit],
                    NULL AS [VersionUnit]
                FROM [dbo].[Space]
                WHERE NOT EXISTS (
                    SELECT 1 
                    FROM [dbo].[RetentionDefault] rd 
                    WHERE rd.[SpaceId] = [dbo].[Space].[Id] 
                      AND rd.[RetentionType] = 'RunbookRetention'
                )
            ");

        log.LogInformation("Successfully added default runbook retention policies for all existing spaces");
    }
}
