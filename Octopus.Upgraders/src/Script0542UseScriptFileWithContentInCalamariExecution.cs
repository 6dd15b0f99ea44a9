/*
 * Cancels every unfinished V2Resilient server task, then empties the NSB tables and all of the
 * listed Executions tables, leaving every table and column in place. The export set is not
 * touched. The cancel runs first, so no task is left Executing, Queued or otherwise active once
 * the execution rows behind it are removed. Each statement is sent as a separate ExecuteNonQuery
 * call and nothing here wraps them in a transaction, so a failure part way through leaves the
 * earlier deletes applied.
 */
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;
using DbUp.Engine.Output;
using Octopus.Upgraders;

namespace Octopus.Upgraders.UpgradeScripts
{
    public class Script0542UseScriptFileWithContentInCalamariExecution : UpgradeScript
    {
        /// <summary>
        /// Export sets need no change for this step, so the override is empty and the upgrade only
        /// affects the database.
        /// </summary>
        public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
        {
        }

        public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
        {
            // Only rows with both the V2Resilient pipeline and one of the four unfinished states
            // change. For example, a Queued V2Resilient task becomes Canceled, while a finished
            // task or a task on another pipeline keeps its state.
            commandExecutor.ExecuteNonQuery(@"UPDATE s 
SET s.State = 'Canceled'
FROM dbo.ServerTask s
WHERE s.State IN ('Executing', 'Cancelling', 'Queued', 'New') AND s.ExecutionPipeline = 'V2Resilient'
");
            // Clears the NSB endpoint tables, their .Delayed counterparts and SubscriptionRouting,
            // so none of their rows outlive the execution rows deleted below.
            commandExecutor.ExecuteNonQuery(@"DELETE FROM [NSB].[ExecutionsEndpoint]");
            commandExecutor.ExecuteNonQuery(@"DELETE FROM [NSB].[ExecutionsEndpoint.Delayed]");
            commandExecutor.ExecuteNonQuery(@"DELETE FROM [NSB].[CoreEndpoint]");
            commandExecutor.ExecuteNonQuery(@"DELETE FROM [NSB].[CoreEndpoint.Delayed]");
            commandExecutor.ExecuteNonQuery(@"DELETE FROM [NSB].[SubscriptionRouting]");
            // With no WHERE clause every row is removed, but the table and its columns stay, ready
            // for later scripts to reshape.
            commandExecutor.ExecuteNonQuery(@"DELETE from [Executions].[BaseInterruptionExecution]");
            commandExecutor.ExecuteNonQuery(@"DELETE FROM [Executions].[ServiceMessageProperty]");
            commandExecutor.ExecuteNonQuery(@"DELETE FROM [Executions].[ServiceMessage]");
            commandExecutor.ExecuteNonQuery(@"DELETE FROM [Executions].[TaskLogState]");
            commandExecutor.ExecuteNonQuery(@"DELETE FROM [Executions].[DeferredActionArgs<WriteEventArgs>]");
            commandExecutor.ExecuteNonQuery(@"DELETE FROM [Executions].[SensitiveValueMaskerState<WriteEventArgs>]");
            commandExecutor.ExecuteNonQuery(@"DELETE FROM [Executions].[SensitiveDataMaskState<WriteEventArgs>]");
            commandExecutor.ExecuteNonQuery(@"DELETE FROM [Executions].[WriteEventArgs]");
            commandExecutor.ExecuteNonQuery(@"DELETE FROM [Executions].[ScriptExecution]");
            commandExecutor.ExecuteNonQuery(@"DELETE FROM [Executions].[ScriptOutputFilterState]");
            commandExecutor.ExecuteNonQuery(@"DELETE FROM [Executions].[ActionExecution]");
            commandExecutor.ExecuteNonQuery(@"DELETE FROM [Executions].[TransientErrorDetectionForActionDispatcherExecution]");
            commandExecutor.ExecuteNonQuery(@"DELETE FROM [Executions].[GuidanceForActionDispatcherExecution]");
            commandExecutor.ExecuteNonQuery(@"DELETE FROM [Executions].[BaseDispatcherExecution]");
            commandExecutor.ExecuteNonQuery(@"DELETE FROM [Executions].[BaseWorkerLeasingExecution]");
            commandExecutor.ExecuteNonQuery(@"DELETE FROM [Executions].[BaseWorkerReleasingExecution]");
            commandExecutor.ExecuteNonQuery(@"DELETE FROM [Executions].[BaseActionExecutorExecution]");
            commandExecutor.ExecuteNonQuery(@"DELETE FROM [Executions].[CalamariExecution]");
            commandExecutor.ExecuteNonQuery(@"DELETE FROM [Executions].[AcquisitionTaskPlanExecution]");
            commandExecutor.ExecuteNonQuery(@"DELETE FROM [Executions].[StepExecutionBase]");
            commandExecutor.ExecuteNonQuery(@"DELETE FROM [Executions].[ProcessStepExecution]");
            commandExecutor.ExecuteNonQuery(@"DELETE FROM [Executions].[MachineExecutionParallelSlot]");
            commandExecutor.ExecuteNonQuery(@"DELETE FROM [Executions].[PlannedExecution<MachineExecution>]");
            commandExecutor.ExecuteNonQuery(@"DELETE FROM [Executions].[KnownExecutionError]");
            commandExecutor.ExecuteNonQuery(@"DELETE FROM [Executions].[ParallelMachineExecution]");
            commandExecutor.ExecuteNonQuery(@"DELETE FROM [Executions].[ProcessExecutions]");
            // MachineExecution is emptied last of all.
            commandExecutor.ExecuteNonQuery(@"DELETE FROM [Executions].[MachineExecution]");
        }
    }
}
