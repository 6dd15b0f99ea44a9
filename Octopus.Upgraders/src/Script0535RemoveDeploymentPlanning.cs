/*
 * Cancels unfinished V2Resilient server tasks and clears the NSB endpoint tables, then reshapes
 * ProcessExecutions: DeploymentPlanning is renamed to WorkerPools, and Plan and Tags columns are
 * added.
 */
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;

namespace Octopus.Upgraders.UpgradeScripts
{
    public class Script0535RemoveDeploymentPlanning : UpgradeScript
    {
        public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
        {
        }

        public override void UpgradeSql(IDbCommandExecutor commandExecutor, DbUp.Engine.Output.IUpgradeLog log)
        {
            // Tasks in other states or on other pipelines keep their State.
            commandExecutor.ExecuteNonQuery(@"UPDATE s 
SET s.State = 'Canceled'
FROM dbo.ServerTask s
WHERE s.State IN ('Executing', 'Cancelling', 'Queued', 'New') AND s.ExecutionPipeline = 'V2Resilient'
");
            commandExecutor.ExecuteNonQuery(@"delete from [NSB].[ExecutionsEndpoint]");
            commandExecutor.ExecuteNonQuery(@"delete from [NSB].[ExecutionsEndpoint.Delayed]");
            commandExecutor.ExecuteNonQuery(@"delete from [NSB].[CoreEndpoint]");
            commandExecutor.ExecuteNonQuery(@"delete from [NSB].[CoreEndpoint.Delayed]");
            // sp_rename keeps the column's data and type; only its name changes.
            commandExecutor.ExecuteNonQuery(@"EXEC sp_rename N'[Executions].[ProcessExecutions].[DeploymentPlanning]', N'WorkerPools', N'COLUMN';");
            // NOT NULL can be added to a table with rows only because the named default fills each
            // existing row with an empty string; Tags below relies on the same.
            commandExecutor.ExecuteNonQuery(@"ALTER TABLE [Executions].[ProcessExecutions] ADD [Plan] nvarchar(max) NOT NULL CONSTRAINT DF_ProcessExecutions_Plan DEFAULT N'';");
            commandExecutor.ExecuteNonQuery(@"ALTER TABLE [Executions].[ProcessExecutions] ADD [Tags] nvarchar(max) NOT NULL CONSTRAINT DF_ProcessExecutions_Tags DEFAULT N'';");
        }
    }
}
