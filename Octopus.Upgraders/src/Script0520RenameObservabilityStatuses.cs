/*
 * Renames status columns in two Observability tables using sp_rename with the COLUMN type.
 * Status_Message becomes HealthStatus_Message and Status_StatusCode becomes HealthStatus_Code in
 * both ChildKubernetesMonitoredResources and AppliedKubernetesMonitoredResources.
 * SyncStatus_SyncStatusCode on the applied table becomes SyncStatus_Code. Data is neither moved
 * nor changed, and each rename is sent as its own command.
 */
using DbUp.Engine.Output;
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;

namespace Octopus.Upgraders.UpgradeScripts;

public class Script0520RenameObservabilityStatuses : UpgradeScript
{
    public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
    {
    }

    public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
    {
        // The old column is given fully qualified by schema and table, while the new name is bare,
        // as sp_rename expects.
        commandExecutor.ExecuteNonQuery("""
                                        EXEC sp_rename N'[Observability].[ChildKubernetesMonitoredResources].[Status_Message]', N'HealthStatus_Message', N'COLUMN';
                                        """);

        commandExecutor.ExecuteNonQuery("""
                                        EXEC sp_rename N'[Observability].[ChildKubernetesMonitoredResources].[Status_StatusCode]', N'HealthStatus_Code', N'COLUMN';
                                        """);

        commandExecutor.ExecuteNonQuery("""
                                        EXEC sp_rename N'[Observability].[AppliedKubernetesMonitoredResources].[Status_Message]', N'HealthStatus_Message', N'COLUMN'
                                        """);

        // Only the applied table has this sync status rename; the child table gets just the two
        // health status renames.
        commandExecutor.ExecuteNonQuery("""
                                        EXEC sp_rename N'[Observability].[AppliedKubernetesMonitoredResources].[SyncStatus_SyncStatusCode]', N'SyncStatus_Code', N'COLUMN';
                                        """);

        commandExecutor.ExecuteNonQuery("""
                                        EXEC sp_rename N'[Observability].[AppliedKubernetesMonitoredResources].[Status_StatusCode]', N'HealthStatus_Code', N'COLUMN';
                                        """);
    }
}
