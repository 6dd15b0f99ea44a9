/*
 * Renames MachineId to ResourceSourceId on three Observability tables, plus the two indexes whose
 * names contain it, with one sp_rename call per object.
 */
using DbUp.Engine;
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;

namespace Octopus.Upgraders.UpgradeScripts;

public class Script0612ChangeMachineIdToResourceSourceId : UpgradeScript
{
    public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
    {
    }

    public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
    {
        // sp_rename changes only the name and keeps the column's data, type and index membership.
        // Indexes are renamed separately so their names match their columns.
        commandExecutor.ExecuteNonQuery("EXEC sp_rename N'[Observability].[DesiredResources].[MachineId]', N'ResourceSourceId', N'COLUMN';");
        // Index names are given in table-qualified form, and the INDEX object type tells sp_rename
        // to treat the name as an index.
        commandExecutor.ExecuteNonQuery("EXEC sp_rename N'[Observability].[DesiredResources].[IX_DesiredResources_ApplicationInstanceId_MachineId_Name_KubernetesNamespace_Group_Kind]', N'IX_DesiredResources_ApplicationInstanceId_ResourceSourceId_Name_KubernetesNamespace_Group_Kind', N'INDEX';");
        commandExecutor.ExecuteNonQuery("EXEC sp_rename N'[Observability].[ChildKubernetesMonitoredResources].[MachineId]', N'ResourceSourceId', N'COLUMN';");
        commandExecutor.ExecuteNonQuery("EXEC sp_rename N'[Observability].[ChildKubernetesMonitoredResources].[IX_ChildKubernetesMonitoredResources_ApplicationInstanceId_MachineId]', N'IX_ChildKubernetesMonitoredResources_ApplicationInstanceId_ResourceSourceId', N'INDEX';");
        // For AppliedKubernetesMonitoredResources only the column is renamed.
        commandExecutor.ExecuteNonQuery("EXEC sp_rename N'[Observability].[AppliedKubernetesMonitoredResources].[MachineId]', N'ResourceSourceId', N'COLUMN';");
    }
}
