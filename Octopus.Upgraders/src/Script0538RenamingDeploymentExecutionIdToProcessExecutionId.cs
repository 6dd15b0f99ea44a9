/*
 * Cancels unfinished V2Resilient server tasks, clears the NSB endpoint tables, then renames
 * DeploymentExecutionId to ProcessExecutionId in ScriptExecution, CalamariExecution and
 * AcquisitionTaskPlanExecution of the Executions schema.
 */
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;

namespace Octopus.Upgraders.UpgradeScripts
{
    public class Script0538RenamingDeploymentExecutionIdToProcessExecutionId : UpgradeScript
    {
        public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
        {
        }

        public override void UpgradeSql(IDbCommandExecutor commandExecutor, DbUp.Engine.Output.IUpgradeLog log)
        {
            // New, Queued, Executing and Cancelling all become Canceled; tasks on other pipelines
            // or in other states are not changed.
            commandExecutor.ExecuteNonQuery(@"UPDATE s 
SET s.State = 'Canceled'
FROM dbo.ServerTask s
WHERE s.State IN ('Executing', 'Cancelling', 'Queued', 'New') AND s.ExecutionPipeline = 'V2Resilient'
");
            commandExecutor.ExecuteNonQuery(@"delete from [NSB].[ExecutionsEndpoint]");
            commandExecutor.ExecuteNonQuery(@"delete from [NSB].[ExecutionsEndpoint.Delayed]");
            commandExecutor.ExecuteNonQuery(@"delete from [NSB].[CoreEndpoint]");
            commandExecutor.ExecuteNonQuery(@"delete from [NSB].[CoreEndpoint.Delayed]");
            // Each rename keeps the column's data; queries on these three tables must use the new
            // name once this has run.
            commandExecutor.ExecuteNonQuery(@"EXEC sp_rename N'[Executions].[ScriptExecution].[DeploymentExecutionId]', N'ProcessExecutionId', N'COLUMN';");
            commandExecutor.ExecuteNonQuery(@"EXEC sp_rename N'[Executions].[CalamariExecution].[DeploymentExecutionId]', N'ProcessExecutionId', N'COLUMN';");
            commandExecutor.ExecuteNonQuery(@"EXEC sp_rename N'[Executions].[AcquisitionTaskPlanExecution].[DeploymentExecutionId]', N'ProcessExecutionId', N'COLUMN';");
        }
    }
}
