/*
 * Drops the FK_ObservabilityAgent_MachineId foreign key, so that constraint no longer checks
 * ObservabilityAgent MachineId values. The statement fails if the constraint is absent.
 */
using Octopus.Upgraders.ExportSet;

namespace Octopus.Upgraders.UpgradeScripts;

public class Script0518DeleteObservabilityAgentFkConstraint : UpgradeScript
{
    public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context) { }

    public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
    {
        commandExecutor.ExecuteNonQuery("ALTER TABLE [dbo].[ObservabilityAgent] DROP CONSTRAINT [FK_ObservabilityAgent_MachineId]");
    }
}
