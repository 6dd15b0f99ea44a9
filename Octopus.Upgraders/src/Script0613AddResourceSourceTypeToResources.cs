/*
 * Adds a ResourceSourceType column to two Observability tables, fills it from the prefix of
 * ResourceSourceId, then makes it required.
 */
using DbUp.Engine.Output;
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;

namespace Octopus.Upgraders.UpgradeScripts;

public class Script0613AddResourceSourceTypeToResources : UpgradeScript
{
    public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
    {
    }

    public override void UpgradeSql(
        IDbCommandExecutor commandExecutor,
        IUpgradeLog log)
    {
        // The column starts nullable so it can be added to tables that already hold rows; the
        // updates below must run in later calls, once the column exists.
        commandExecutor.ExecuteNonQuery("ALTER TABLE [Observability].[ChildKubernetesMonitoredResources] ADD [ResourceSourceType] nvarchar(34) NULL;");
        commandExecutor.ExecuteNonQuery("ALTER TABLE [Observability].[AppliedKubernetesMonitoredResources] ADD [ResourceSourceType] nvarchar(34) NULL;");

        // Type is chosen by prefix: a ResourceSourceId of Machines-1 gets KubernetesMonitor, and
        // Argo-1 gets ArgoCDInstance.
        commandExecutor.ExecuteNonQuery("UPDATE [Observability].[ChildKubernetesMonitoredResources] SET [ResourceSourceType] = 'KubernetesMonitor' WHERE [ResourceSourceId] LIKE 'Machines%'");
        commandExecutor.ExecuteNonQuery("UPDATE [Observability].[ChildKubernetesMonitoredResources] SET [ResourceSourceType] = 'ArgoCDInstance' WHERE [ResourceSourceId] LIKE 'Argo%'");
        commandExecutor.ExecuteNonQuery("UPDATE [Observability].[AppliedKubernetesMonitoredResources] SET [ResourceSourceType] = 'KubernetesMonitor' WHERE [ResourceSourceId] LIKE 'Machines%'");
        commandExecutor.ExecuteNonQuery("UPDATE [Observability].[AppliedKubernetesMonitoredResources] SET [ResourceSourceType] = 'ArgoCDInstance' WHERE [ResourceSourceId] LIKE 'Argo%'");

        // This succeeds only if every row matched one of the two prefixes above, since any row
        // left NULL blocks the NOT NULL change.
        commandExecutor.ExecuteNonQuery("ALTER TABLE [Observability].[ChildKubernetesMonitoredResources] ALTER COLUMN [ResourceSourceType] nvarchar(34) NOT NULL;");
        commandExecutor.ExecuteNonQuery("ALTER TABLE [Observability].[AppliedKubernetesMonitoredResources] ALTER COLUMN [ResourceSourceType] nvarchar(34) NOT NULL;");
    }
}
