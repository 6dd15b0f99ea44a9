/*
 * Empties Observability.DesiredResources, narrows its name, namespace and GroupVersionKind columns
 * to varchar(253), and replaces its index. The new unique index covers ApplicationInstanceId,
 * MachineId, Name, KubernetesNamespace, Group and Kind. Existing rows are lost.
 */
using DbUp.Engine.Output;
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;

namespace Octopus.Upgraders.UpgradeScripts;

public class Script0497ReduceDesiredResourceSize : UpgradeScript
{
    public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
    {
        // Truncating first ensures no stored value is longer than the narrowed columns allow and
        // none conflicts under the new unique index.
        commandExecutor.ExecuteNonQuery("TRUNCATE TABLE [Observability].[DesiredResources]");
        // Dropped before the ALTER COLUMN statements so the altered columns are not held by an
        // index while their type changes.
        commandExecutor.ExecuteNonQuery("DROP INDEX [IX_DesiredResources_ApplicationInstanceId_Name_KubernetesNamespace_Group_Version_Kind_MachineId_MachineId] ON [Observability].[DesiredResources]");
        commandExecutor.ExecuteNonQuery("ALTER TABLE [Observability].[DesiredResources] ALTER COLUMN [Name] varchar(253) NOT NULL;");
        commandExecutor.ExecuteNonQuery("ALTER TABLE [Observability].[DesiredResources] ALTER COLUMN [KubernetesNamespace] varchar(253) NULL;");
        commandExecutor.ExecuteNonQuery("ALTER TABLE [Observability].[DesiredResources] ALTER COLUMN [GroupVersionKind_Version] varchar(253) NOT NULL;");
        commandExecutor.ExecuteNonQuery("ALTER TABLE [Observability].[DesiredResources] ALTER COLUMN [GroupVersionKind_Kind] varchar(253) NOT NULL;");
        commandExecutor.ExecuteNonQuery("ALTER TABLE [Observability].[DesiredResources] ALTER COLUMN [GroupVersionKind_Group] varchar(253) NOT NULL;");
        // GroupVersionKind_Version is not part of the unique key, so two rows that differ only in
        // Version conflict. A SQL Server unique index treats NULLs as equal, so only one row per
        // remaining key combination can have a NULL namespace.
        commandExecutor.ExecuteNonQuery("""
        CREATE UNIQUE INDEX [IX_DesiredResources_ApplicationInstanceId_MachineId_Name_KubernetesNamespace_Group_Kind] 
            ON [Observability].[DesiredResources] ([ApplicationInstanceId], [MachineId], [Name], [KubernetesNamespace], [GroupVersionKind_Group], [GroupVersionKind_Kind]) 
        """);
    }

    public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
    {
    }
}
