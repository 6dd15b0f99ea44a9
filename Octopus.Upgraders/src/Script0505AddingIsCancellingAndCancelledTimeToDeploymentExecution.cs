/*
 * Adds a nullable CancelledTime column and a non-null IsCancelling flag to DeploymentExecutions.
 */
using DbUp.Engine.Output;
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;

namespace Octopus.Upgraders.UpgradeScripts;

public class Script0505AddingIsCancellingAndCancelledTimeToDeploymentExecution : UpgradeScript
{
    public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
    {
    }

    public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
    {
        commandExecutor.ExecuteNonQuery("""
            ALTER TABLE [Executions].[DeploymentExecutions] ADD [CancelledTime] datetimeoffset NULL;
            """);
        
        // A NOT NULL column needs a default to be added to a table that already has rows; the
        // named DF_ constraint fills those rows with 0, meaning false.
        commandExecutor.ExecuteNonQuery("""
            ALTER TABLE [Executions].[DeploymentExecutions] ADD [IsCancelling] bit NOT NULL CONSTRAINT DF_DeploymentExecutions_IsCancelling DEFAULT CAST(0 AS bit);
""");
    }
}
