/*
 * Drops the Status column from Observability.ApplicationInstances, discarding its values.
 */
using DbUp.Engine.Output;
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;

namespace Octopus.Upgraders.UpgradeScripts;

public class Script0498RemoveApplicationInstanceStatus : UpgradeScript
{
    public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
    {
        // No default-constraint lookup is done, so the drop fails if a constraint or index still
        // references Status.
        commandExecutor.ExecuteNonQuery("ALTER TABLE [Observability].[ApplicationInstances] DROP COLUMN [Status]");
    }

    public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
    {
    }
}
