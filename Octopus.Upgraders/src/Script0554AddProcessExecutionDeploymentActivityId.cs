/*
 * Resets all stored state of the V2Resilient execution pipeline, then adds a DeploymentActivityId
 * column to ProcessExecutions. UpgradeSql first marks unfinished V2Resilient tasks as Canceled. It
 * then empties every listed table in the Executions schema and five NSB message tables, and only
 * after that alters the schema. Because all rows are gone by then, the new nullable column needs
 * no backfill. The export-set hook does nothing.
 */
using DbUp.Engine;
using DbUp.Engine.Output;
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;

namespace Octopus.Upgraders.UpgradeScripts
{
    public class Script0554AddProcessExecutionDeploymentActivityId : UpgradeScript
    {
        public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
        {
        }
        
        public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
        {
            // Only tasks in one of the four listed states on the V2Resilient pipeline are changed.
            // Completed tasks and tasks on other pipelines keep their State.
            commandExecutor.ExecuteNonQuery("UPDATE s \n" +
                                            "SET s.State = 'Canceled'\n" +
                                            "FROM dbo.ServerTask s\n" +
                                            "WHERE s.State IN ('Executing', 'Cancelling', 'Queued', 'New') AND s.ExecutionPipeline = 'V2Resilient'\n");
            // Each DELETE has no WHERE clause and removes every row of its table, whatever task it
            // belonged to. The statements run one at a time in the order written.
            commandExecutor.ExecuteNonQuery(@"DELETE FROM [Executions].[TaskLogState]");
            commandExecutor.ExecuteNonQuery(@"DELETE FROM [Executions].[StepsExecutionParallelSlot]");
            commandExecutor.ExecuteNonQuery(@"DELETE FROM [Executions].[ServiceMessageProperty]");
            commandExecutor.ExecuteNonQuery(@"DELETE FROM [Executions].[RetentionParallelSlot]");
            commandExecutor.ExecuteNonQuery(@"DELETE FROM [Executions].[MachineExecutionParallelSlot]");
            // Table names that contain angle brackets or dots, such as
            // DeferredActionArgs<WriteEventArgs> or ExecutionsEndpoint.Delayed, are valid only
            // because the square brackets make them delimited identifiers.
            commandExecutor.ExecuteNonQuery(@"DELETE FROM [Executions].[DeferredActionArgs<WriteEventArgs>]");
            commandExecutor.ExecuteNonQuery(@"DELETE FROM [Executions].[ActionExecution]");
            commandExecutor.ExecuteNonQuery(@"DELETE FROM [Executions].[AcquisitionTaskPlanExecution]");
            commandExecutor.ExecuteNonQuery(@"DELETE FROM [Executions].[WriteEventArgs]");
            commandExecutor.ExecuteNonQuery(@"DELETE FROM [Executions].[TransientErrorDetectionForActionDispatcherExecution]");
            commandExecutor.ExecuteNonQuery(@"DELETE FROM [Executions].[ServiceMessage]");
            commandExecutor.ExecuteNonQuery(@"DELETE FROM [Executions].[SensitiveValueMaskerState<WriteEventArgs>]");
            commandExecutor.ExecuteNonQuery(@"DELETE FROM [Executions].[ProcessExecutions]");
            commandExecutor.ExecuteNonQuery(@"DELETE FROM [Executions].[PlannedExecution<StepExecutionBase>]");
            commandExecutor.ExecuteNonQuery(@"DELETE FROM [Executions].[PlannedExecution<MachineRetentionExecution>]");
            commandExecutor.ExecuteNonQuery(@"DELETE FROM [Executions].[PlannedExecution<MachineExecution>]");
            commandExecutor.ExecuteNonQuery(@"DELETE FROM [Executions].[StepExecutionBase]");
            commandExecutor.ExecuteNonQuery(@"DELETE FROM [Executions].[SensitiveDataMaskState<WriteEventArgs>]");
            commandExecutor.ExecuteNonQuery(@"DELETE FROM [Executions].[ScriptExecution]");
            commandExecutor.ExecuteNonQuery(@"DELETE FROM [Executions].[MachineRetentionExecution]");
            commandExecutor.ExecuteNonQuery(@"DELETE FROM [Executions].[MachineExecution]");
            commandExecutor.ExecuteNonQuery(@"DELETE FROM [Executions].[GuidanceForActionDispatcherExecution]");
            commandExecutor.ExecuteNonQuery(@"DELETE FROM [Executions].[TransientErrorDetectionForMachineRetentionExecution]");
            commandExecutor.ExecuteNonQuery(@"DELETE FROM [Executions].[ScriptOutputFilterState]");
            commandExecutor.ExecuteNonQuery(@"DELETE FROM [Executions].[BaseDispatcherExecution]");
            commandExecutor.ExecuteNonQuery(@"DELETE FROM [Executions].[GuidanceForNewActionDispatcherExecution]");
            commandExecutor.ExecuteNonQuery(@"DELETE FROM [Executions].[GuidanceForMachineRetentionExecution]");
            commandExecutor.ExecuteNonQuery(@"DELETE FROM [Executions].[BaseWorkerReleasingExecution]");
            commandExecutor.ExecuteNonQuery(@"DELETE FROM [Executions].[BaseWorkerLeasingExecution]");
            commandExecutor.ExecuteNonQuery(@"DELETE FROM [Executions].[RetentionPolicyExecution]");
            commandExecutor.ExecuteNonQuery(@"DELETE FROM [Executions].[BaseInterruptionExecution]");
            commandExecutor.ExecuteNonQuery(@"DELETE FROM [Executions].[ActionRetryExecution]");
            commandExecutor.ExecuteNonQuery(@"DELETE FROM [Executions].[BaseActionExecutorExecution]");
            commandExecutor.ExecuteNonQuery(@"DELETE FROM [Executions].[CalamariExecution]");
            commandExecutor.ExecuteNonQuery(@"DELETE FROM [Executions].[KnownExecutionError]");
            commandExecutor.ExecuteNonQuery(@"DELETE FROM [Executions].[ParallelRetentionExecution]");
            commandExecutor.ExecuteNonQuery(@"DELETE FROM [Executions].[ParallelMachineExecution]");
            commandExecutor.ExecuteNonQuery(@"DELETE FROM [Executions].[CurrentlyExecutingStepsExecution]");
            // These are the same five NSB tables that
            // Script0553AddCommonServiceBusMessageContracts clears, so no queued or delayed
            // message is left in them after this step.
            commandExecutor.ExecuteNonQuery(@"DELETE FROM [NSB].[ExecutionsEndpoint]");
            commandExecutor.ExecuteNonQuery(@"DELETE FROM [NSB].[ExecutionsEndpoint.Delayed]");
            commandExecutor.ExecuteNonQuery(@"DELETE FROM [NSB].[CoreEndpoint]");
            commandExecutor.ExecuteNonQuery(@"DELETE FROM [NSB].[CoreEndpoint.Delayed]");
            commandExecutor.ExecuteNonQuery(@"DELETE FROM [NSB].[SubscriptionRouting]");

            // Runs after the deletes, when ProcessExecutions is empty. Because the column is
            // nvarchar(max) NULL it needs no default, and no existing row holds a value.
            commandExecutor.ExecuteNonQuery("ALTER TABLE [Executions].[ProcessExecutions] ADD [DeploymentActivityId] nvarchar(max) NULL;");
        }
    }
}
