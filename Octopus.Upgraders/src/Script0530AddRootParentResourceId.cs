/*
 * Empties ChildKubernetesMonitoredResources, then adds a non-null RootParentResourceId column and
 * makes ParentResourceId non-null.
 */
using DbUp.Engine.Output;
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;
using Octopus.Versioning;

namespace Octopus.Upgraders.UpgradeScripts
{
    public class Script0530AddRootParentResourceId : UpgradeScript
    {
        public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
        {
        }

        public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
        {
            // The delete must run first. Adding a NOT NULL column with no default fails on a table
            // that has rows, and making ParentResourceId non-null fails if any row holds NULL.
            commandExecutor.ExecuteNonQuery("DELETE FROM [Observability].[ChildKubernetesMonitoredResources];");
            commandExecutor.ExecuteNonQuery("ALTER TABLE [Observability].[ChildKubernetesMonitoredResources] ADD [RootParentResourceId] uniqueidentifier NOT NULL;");
            commandExecutor.ExecuteNonQuery("ALTER TABLE [Observability].[ChildKubernetesMonitoredResources] ALTER COLUMN [ParentResourceId] uniqueidentifier NOT NULL;");
        }
    }
}
