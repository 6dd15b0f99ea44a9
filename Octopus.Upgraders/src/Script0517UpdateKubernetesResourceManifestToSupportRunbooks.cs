/*
 * Changes the KubernetesResourceManifest table so that DeploymentId may be null, adds RunbookRunId
 * and a required ExecutionType, and rebuilds the hash-based uniqueness check so it covers these
 * columns. UpgradeSql runs its statements in a fixed order. The unique constraint is dropped
 * before the computed column it uses. New columns are added and backfilled before being made NOT
 * NULL. The hash column and its constraint are recreated last, so they see the final set of
 * columns. UpgradeExportSet does nothing, so export sets are left unchanged.
 */
using DbUp.Engine.Output;
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;

namespace Octopus.Upgraders.UpgradeScripts;

public class Script0517UpdateKubernetesResourceManifestToSupportRunbooks : UpgradeScript
{
    public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
    {
    }

    public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
    {
        // The constraint goes first because SQL Server will not drop a column that a constraint
        // still references.
        commandExecutor.ExecuteNonQuery("""
                                        ALTER TABLE [dbo].[KubernetesResourceManifest] DROP CONSTRAINT [UQ_KubernetesResourceManifestUniqueHashColumn]
                                        """);
        // The computed column's definition can't be altered in place, so it is dropped here and
        // recreated below with ExecutionType and RunbookRunId in its hash input.
        commandExecutor.ExecuteNonQuery("""
                                        ALTER TABLE [dbo].[KubernetesResourceManifest] DROP COLUMN [HashColumn]
                                        """);
        // Both columns are added as NULL so the ALTER succeeds on a table that already holds rows.
        commandExecutor.ExecuteNonQuery("""
                                        ALTER TABLE [dbo].[KubernetesResourceManifest]
                                        ADD [RunbookRunId] NVARCHAR(50) NULL,
                                        [ExecutionType] NVARCHAR(50) NULL
                                        """);
        commandExecutor.ExecuteNonQuery("""
                                        ALTER TABLE [dbo].[KubernetesResourceManifest]
                                        ALTER COLUMN [DeploymentId] NVARCHAR(50) NULL
                                        """);
        // There is no WHERE clause, so every existing row is tagged 'Deployment'. This must run
        // before the NOT NULL change below, or that change fails on the nulls just added.
        commandExecutor.ExecuteNonQuery("""
                                        UPDATE [dbo].[KubernetesResourceManifest]
                                            SET [ExecutionType] = 'Deployment'
                                        """);
        commandExecutor.ExecuteNonQuery("""
                                        ALTER TABLE [dbo].[KubernetesResourceManifest]
                                            ALTER COLUMN [ExecutionType] NVARCHAR(50) NOT NULL
                                        """);
        // CONCAT treats NULL as an empty string, so a row without a RunbookRunId still gets a
        // hash. The '|' separators keep values from running together; without them 'ab','c' and
        // 'a','bc' would hash alike. PERSISTED with a fixed BINARY(32), the SHA-256 size, lets the
        // unique constraint index the column.
        commandExecutor.ExecuteNonQuery("""
                                        ALTER TABLE [dbo].[KubernetesResourceManifest]
                                        ADD [HashColumn] AS CAST(HASHBYTES('SHA2_256',
                                                                         CONCAT(
                                                                                 [SpaceId], '|',
                                                                                 [ExecutionType], '|',
                                                                                 [DeploymentId], '|',
                                                                                 [RunbookRunId], '|',
                                                                                 [MachineId], '|',
                                                                                 [DeploymentActionId], '|',
                                                                                 [Name], '|',
                                                                                 [KubernetesNamespace], '|',
                                                                                 [GroupVersionKind_Group], '|',
                                                                                 [GroupVersionKind_Version], '|',
                                                                                 [GroupVersionKind_Kind], '|'
                                                                         )
                                                               ) AS BINARY(32)) PERSISTED;
                                        """);
        // The constraint is recreated under the name dropped above, now enforcing uniqueness over
        // the extended key.
        commandExecutor.ExecuteNonQuery("""
                                        ALTER TABLE [dbo].[KubernetesResourceManifest]
                                        ADD CONSTRAINT
                                            [UQ_KubernetesResourceManifestUniqueHashColumn] UNIQUE ([HashColumn])
                                        """);
    }
}
