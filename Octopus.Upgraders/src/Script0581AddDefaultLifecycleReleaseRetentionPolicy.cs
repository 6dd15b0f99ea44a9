/*
 * Gives every space that lacks one a LifecycleRelease retention default, using one INSERT ...
 * SELECT over dbo.Space with a log line before and after. The NOT EXISTS filter skips spaces that
 * already have a row of that retention type, so running it again adds nothing. The export-set step
 * leaves export sets unchanged.
 */
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;

namespace Octopus.Upgraders.UpgradeScripts;

/// <summary>
/// Upgrade script to add default lifecycle release retention policies for all existing spaces.
/// This policy has:
/// - RetentionType: LifecycleRelease
/// - Strategy: Forever (meaning keep everything)
/// - Name: Default Lifecycle Release Retention Policy
/// </summary>
public class Script0581AddDefaultLifecycleReleaseRetentionPolicy : UpgradeScript
{
    public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
    {
    }

    public override void UpgradeSql(IDbCommandExecutor commandExecutor, DbUp.Engine.Output.IUpgradeLog log)
    {
        log.LogInformation("Adding default lifecycle release retention policy (Forever) for all existing spaces");

        // The Id is built from the space Id, so a space with Id Spaces-1 gets
        // LifecycleReleaseRetentionDefault-Spaces-1. All six quantity and unit columns are NULL
        // for this strategy. LastModified is the server's current time with its offset, taken from
        // SYSDATETIMEOFFSET().
        commandExecutor.ExecuteNonQuery(@"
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
                    CONCAT('LifecycleReleaseRetentionDefault-', [Id]) AS [Id],
                    [Id] AS [SpaceId],
                    'LifecycleRelease' AS [RetentionType],
                    'Default Lifecycle Release Retention Policy' AS [Name],
                    'Forever' AS [Strategy],
                    SYSDATETIMEOFFSET() AS [LastModified],
                    NULL AS [QuantityToKeep],
                    NULL AS [RetentionUnit],
                    NULL AS [QuantityOfPackagesToKeep],
                    NULL AS [QuantityOfVersionsToKeep],
                    NULL AS [PackageUnit],
                    NULL AS [VersionUnit]
                FROM [dbo].[Space]
                WHERE NOT EXISTS (
                    SELECT 1 
                    FROM [dbo].[RetentionDefault] rd 
                    WHERE rd.[SpaceId] = [dbo].[Space].[Id] 
                      AND rd.[RetentionType] = 'LifecycleRelease'
                )
            ");

        // Written only after ExecuteNonQuery returns, so it is not logged if the insert throws.
        log.LogInformation("Successfully added default lifecycle release retention policies for all existing spaces");
    }
}
