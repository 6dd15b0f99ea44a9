/*
 * Renames KubernetesResourceManifest.DeploymentActionSlug to DeploymentActionId and rebuilds the
 * persisted HashColumn over the renamed column. The steps run in a fixed order. The unique
 * constraint goes first because it holds HashColumn, HashColumn goes before the rename, and both
 * are recreated afterwards.
 */
using DbUp.Engine.Output;
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;

namespace Octopus.Upgraders.UpgradeScripts;

public class Script0495RenameKubernetesResourceManifestDeploymentActionColumn : UpgradeScript
{
    /// <summary>
    /// HashColumn is SHA2-256 over nine fields, each followed by '|', cast to 32 bytes. For
    /// example, values a, b, c give 'a|b|c|'. CONCAT treats NULL as an empty string, so a NULL
    /// namespace still hashes, and it hashes the same as ''.
    /// </summary>
    public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
    {
        // Drop the unique constraint so we can recreate it with the updated hash
        commandExecutor.ExecuteNonQuery("ALTER TABLE [dbo].[KubernetesResourceManifest] DROP CONSTRAINT [UQ_KubernetesResourceManifestUniqueHashColumn]");

        // Drop the old hash column
        commandExecutor.ExecuteNonQuery("ALTER TABLE [dbo].[KubernetesResourceManifest] DROP COLUMN [HashColumn]");

        // Rename the column
        commandExecutor.ExecuteNonQuery("EXEC sp_rename N'[dbo].[KubernetesResourceManifest].[DeploymentActionSlug]', N'DeploymentActionId', N'COLUMN';");

        // Recreate the hash column
        commandExecutor.ExecuteNonQuery(@"ALTER TABLE [dbo].[KubernetesResourceManifest]
ADD [HashColumn] AS CAST(HASHBYTES('SHA2_256',
                                 CONCAT(
                                         [SpaceId], '|',
                                         [DeploymentId], '|',
                                         [MachineId], '|',
                                         [DeploymentActionId], '|',
                                         [Name], '|',
                                         [KubernetesNamespace], '|',
                                         [GroupVersionKind_Group], '|',
                                         [GroupVersionKind_Version], '|',
                                         [GroupVersionKind_Kind], '|'
                                 )
                       ) AS BINARY(32)) PERSISTED;");

        // Recreate the unique constraint with the updated column
        commandExecutor.ExecuteNonQuery(@"ALTER TABLE [dbo].[KubernetesResourceManifest]
ADD CONSTRAINT
    [UQ_KubernetesResourceManifestUniqueHashColumn] UNIQUE ([HashColumn])");
    }

    public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
    {
    }
}
