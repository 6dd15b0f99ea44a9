/*
 * Drops the JSON column from KubernetesTaskResourceStatus, writing a line to the upgrade log
 * first; with no existence check, this ALTER fails if the column is not there.
 */
using DbUp.Engine.Output;
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;

namespace Octopus.Upgraders.UpgradeScripts;

public class Script0451DropKubernetesTaskResourceStatusJsonColumn : UpgradeScript
{
    public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
    {
    }

    public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
    {
        log.LogInformation("Normalization - KubernetesTaskResourceStatus: Dropping JSON column");
        commandExecutor.ExecuteNonQuery("ALTER TABLE [KubernetesTaskResourceStatus] DROP COLUMN [JSON]");
    }
}
