/*
 * Inserts a default lifecycle Tentacle retention row into RetentionDefault for each space that
 * lacks one, with Strategy 'Forever' and every quantity and unit column NULL. It needs the
 * RetentionDefault table, created by Script0578CreateRetentionDefaultsTable, to exist already.
 */
using DbUp.Engine.Output;
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;

namespace Octopus.Upgraders.UpgradeScripts;

public class Script0580AddDefaultLifecycleTentacleRetentionPolicy : UpgradeScript
{
    public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
    {
    }

    public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
    {
        log.LogInformation("Adding default lifecycle tentacle retention policy (Forever) for all existing spaces");

        // The Id is built from the space Id, so a space with Id Spaces-1 gets
        // 'LifecycleTentacleRetentionDefault-Spaces-1'. NOT EXISTS skips spaces that already have
        // a 'LifecycleTentacle' row, which keeps a rerun from inserting duplicates and from
        // breaking the unique (RetentionType, SpaceId) constraint. LastModified takes the database
        // server's current time with offset.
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
                    CONCAT('LifecycleTentacleRetentionDefault-', [Id]) AS [Id],
                    [Id] AS [SpaceId],
                    'LifecycleTentacle' AS [RetentionType],
                    'Default Lifecycle Tentacle Retention Policy' AS [Name],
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
                      AND rd.[RetentionType] = 'LifecycleTentacle'
                )
            ");

        log.LogInformation("Successfully added default lifecycle tentacle retention policies for all existing spaces");
    }
}
