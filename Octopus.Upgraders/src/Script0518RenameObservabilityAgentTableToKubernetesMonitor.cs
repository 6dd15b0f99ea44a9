/*
 * Renames the ObservabilityAgent table to KubernetesMonitor with sp_rename, along with its primary
 * key, two unique constraints and one index. The four object renames reach each object through the
 * old table name. They therefore have to run before the table itself is renamed in the last step.
 * Export sets are left unchanged.
 */
using DbUp.Engine.Output;
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;

namespace Octopus.Upgraders.UpgradeScripts;

public class Script0518RenameObservabilityAgentTableToKubernetesMonitor : UpgradeScript
{
    public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
    {
    }

    public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
    {
        // The key, constraints and index get names that match the new table, so no name still
        // mentions ObservabilityAgent.
        commandExecutor.ExecuteNonQuery("""
                                        EXEC sp_rename '[dbo].[ObservabilityAgent].[PK_ObservabilityAgent_Id]', 'PK_KubernetesMonitor_Id'
                                        """);
        commandExecutor.ExecuteNonQuery("""
                                        EXEC sp_rename '[dbo].[ObservabilityAgent].[UQ_ObservabilityAgentAuthenticationTokenUnique]', 'UQ_KubernetesMonitorAuthenticationTokenUnique'
                                        """);
        commandExecutor.ExecuteNonQuery("""
                                        EXEC sp_rename '[dbo].[ObservabilityAgent].[UQ_ObservabilityAgentInstallationIdUniquePerSpace]', 'UQ_KubernetesMonitorInstallationIdUniquePerSpace'
                                        """);
        commandExecutor.ExecuteNonQuery("""
                                        EXEC sp_rename '[dbo].[ObservabilityAgent].[IX_ObservabilityAgent_MachineId]', 'IX_KubernetesMonitor_MachineId'
                                        """);
        // Only the table name changes here; its columns and rows stay as they are.
        commandExecutor.ExecuteNonQuery("""
                                        EXEC sp_rename '[dbo].[ObservabilityAgent]', 'KubernetesMonitor'
                                        """);
    }
}
