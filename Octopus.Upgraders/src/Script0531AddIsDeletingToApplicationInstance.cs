/*
 * Sets AppliedKubernetesMonitoredResourceType to nvarchar(34) not null and adds an IsDeleting flag
 * to ApplicationInstances.
 */
using DbUp.Engine.Output;
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;
using Octopus.Versioning;

namespace Octopus.Upgraders.UpgradeScripts
{
    public class Script0531AddIsDeletingToApplicationInstance : UpgradeScript
    {
        public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
        {
        }

        public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
        {
            // This ALTER fails if any existing value is NULL or longer than 34 characters.
            commandExecutor.ExecuteNonQuery("ALTER TABLE [Observability].[AppliedKubernetesMonitoredResources] ALTER COLUMN [AppliedKubernetesMonitoredResourceType] nvarchar(34) NOT NULL;");
            // The named default gives existing rows IsDeleting = 0 and stays in place for new
            // rows.
            commandExecutor.ExecuteNonQuery("ALTER TABLE [Observability].[ApplicationInstances] ADD [IsDeleting] bit NOT NULL CONSTRAINT [DF_ApplicationInstance_IsDeleting] DEFAULT 0;");
        }
    }
}
