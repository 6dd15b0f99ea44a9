/*
 * Adds nullable Guid reference columns to the child and applied Kubernetes monitored-resource
 * tables and creates two tables that store manifests and JSON patches as binary blobs keyed by
 * Guid. No constraint in this script links the new columns to the new tables, so any Guid or NULL
 * is accepted.
 */
using DbUp.Engine.Output;
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;

namespace Octopus.Upgraders.UpgradeScripts;

/// <summary>
/// <para>Adds JsonPatches and KubernetesManifests tables.</para>
/// <para>Adds ManifestId to the ChildKubernetesMonitoredResources tables.</para>
/// <para>Add JsonPatchId and ManifestId columns to the AppliedKubernetesMonitoredResources table.</para>
/// </summary>
public class Script0562AddKLOSManifestsAndJsonPatches : UpgradeScript
{
    public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
    {
    }
    
    public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
    {
        // The new columns are nullable, so existing rows get NULL and need no backfill.
        commandExecutor.ExecuteNonQuery("ALTER TABLE [Observability].[ChildKubernetesMonitoredResources] ADD [ManifestId] uniqueidentifier NULL;");
        commandExecutor.ExecuteNonQuery("ALTER TABLE [Observability].[AppliedKubernetesMonitoredResources] ADD [JsonPatchId] uniqueidentifier NULL;");
        commandExecutor.ExecuteNonQuery("ALTER TABLE [Observability].[AppliedKubernetesMonitoredResources] ADD [ManifestId] uniqueidentifier NULL;");
        
        // DataVersion is a rowversion, which SQL Server sets on insert and changes on every update
        // of the row. JsonPatch is required and holds raw bytes.
        commandExecutor.ExecuteNonQuery("CREATE TABLE [Observability].[KubernetesJsonPatches] (\n[Id] uniqueidentifier NOT NULL,\n[JsonPatch] varbinary(max) NOT NULL,\n[DataVersion] rowversion NOT NULL,\nCONSTRAINT [PK_KubernetesJsonPatches] PRIMARY KEY ([Id])\n);");
        // This has the same shape as the patches table, with Manifest holding the blob.
        commandExecutor.ExecuteNonQuery("CREATE TABLE [Observability].[KubernetesManifests] (\n[Id] uniqueidentifier NOT NULL,\n[Manifest] varbinary(max) NOT NULL,\n[DataVersion] rowversion NOT NULL,\nCONSTRAINT [PK_KubernetesManifests] PRIMARY KEY ([Id])\n);");
    }
}
