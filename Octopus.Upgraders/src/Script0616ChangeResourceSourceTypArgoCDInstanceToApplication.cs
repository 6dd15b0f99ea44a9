/*
 * Renames the ArgoCDInstance resource source type to ArgoCDApplication in three Observability
 * tables, with one UPDATE per table.
 */
using DbUp.Engine.Output;
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;

namespace Octopus.Upgraders.UpgradeScripts;

public class Script0616ChangeResourceSourceTypArgoCDInstanceToApplication : UpgradeScript
{
    public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
    {
        // ResourceSourceType is not included in the export set
    }

    public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
    {
        // Each UPDATE matches only rows that still hold ArgoCDInstance. Rows already set to
        // ArgoCDApplication are left as they are, and running the statements again changes
        // nothing.
        commandExecutor.ExecuteNonQuery("UPDATE [Observability].[DesiredResources] SET [ResourceSourceType] = 'ArgoCDApplication' WHERE [ResourceSourceType] = 'ArgoCDInstance'");
        commandExecutor.ExecuteNonQuery("UPDATE [Observability].[ChildKubernetesMonitoredResources] SET [ResourceSourceType] = 'ArgoCDApplication' WHERE [ResourceSourceType] = 'ArgoCDInstance'");
        commandExecutor.ExecuteNonQuery("UPDATE [Observability].[AppliedKubernetesMonitoredResources] SET [ResourceSourceType] = 'ArgoCDApplication' WHERE [ResourceSourceType] = 'ArgoCDInstance'");
    }
}
