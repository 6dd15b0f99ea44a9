/*
 * Forces every V2Resilient server task that has not reached a final state into the Canceled state.
 * It then wipes the NSB endpoint queues with their delayed tables, the subscription and saga
 * tables, and the listed Executions tables. The export-set step is empty, so only the database is
 * touched. The task update comes first, and each delete follows as its own ExecuteNonQuery call,
 * in the order written.
 */
using DbUp.Engine.Output;
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;

namespace Octopus.Upgraders.UpgradeScripts;

public class Script0567DropContributedVariablesFromExecutionMachines : UpgradeScript
{
    /// <summary>
    /// Leaves exported data as it is.
    /// </summary>
    public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
    {
    }

    public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
    {
        // Selects tasks whose State is New, Queued, Executing or Cancelling and whose
        // ExecutionPipeline is V2Resilient. For example, three V2Resilient tasks in Queued,
        // Executing and Success give two rows set to Canceled, and the Success task is untouched.
        // Tasks on any other pipeline are never matched.
        commandExecutor.ExecuteNonQuery(@"UPDATE s 
SET s.State = 'Canceled'
FROM dbo.ServerTask s
WHERE s.State IN ('Executing', 'Cancelling', 'Queued', 'New') AND s.ExecutionPipeline = 'V2Resilient'
");
        //These messages might be mid-flight but will get dropped when the task is cancelled. We can delete the persisted messages from prior to the task being altered. 
        
        commandExecutor.ExecuteNonQuery(@"DELETE FROM [NSB].[ExecutionsEndpoint]");
        // Delayed-message tables are emptied right after their matching endpoint tables, for
        // ExecutionsEndpoint, CoreEndpoint, AtMostOnceExecutionsEndpoint and
        // LowDbUsageExecutionsEndpoint alike.
        commandExecutor.ExecuteNonQuery(@"DELETE FROM [NSB].[ExecutionsEndpoint.Delayed]");
        commandExecutor.ExecuteNonQuery(@"DELETE FROM [NSB].[CoreEndpoint]");
        commandExecutor.ExecuteNonQuery(@"DELETE FROM [NSB].[CoreEndpoint.Delayed]");
        commandExecutor.ExecuteNonQuery(@"DELETE FROM [NSB].[AtMostOnceExecutionsEndpoint]");
        commandExecutor.ExecuteNonQuery(@"DELETE FROM [NSB].[AtMostOnceExecutionsEndpoint.Delayed]");
        commandExecutor.ExecuteNonQuery(@"DELETE FROM [NSB].[LowDbUsageExecutionsEndpoint]");
        commandExecutor.ExecuteNonQuery(@"DELETE FROM [NSB].[LowDbUsageExecutionsEndpoint.Delayed]");
        // SubscriptionRouting loses all of its rows too, since the statement has no filter.
        commandExecutor.ExecuteNonQuery(@"DELETE FROM [NSB].[SubscriptionRouting]");
        // Emptying the saga table drops any saga state tied to the messages just deleted.
        commandExecutor.ExecuteNonQuery(@"DELETE FROM [NSB].[ExecutionsEndpoint_ProcessExecutionSaga]");
        
        
        // The Executions schema is cleared table by table with unfiltered deletes, so rows for any
        // task are removed, not only those for the tasks cancelled above; dbo.ServerTask rows are
        // kept.
        commandExecutor.ExecuteNonQuery(@"DELETE FROM [Executions].[TaskLogState]");
        commandExecutor.ExecuteNonQuery(@"DELETE FROM [Executions].[StepsExecutionParallelSlot]");
        commandExecutor.ExecuteNonQuery(@"DELETE FROM [Executions].[ServiceMessageProperty]");
        commandExecutor.ExecuteNonQuery(@"DELETE FROM [Executions].[MachineRetentionExecution]");
        commandExecutor.ExecuteNonQuery(@"DELETE FROM [Executions].[MachineExecutionParallelSlot]");
        commandExecutor.ExecuteNonQuery(@"DELETE FROM [Executions].[DeferredActionArgs<WriteEventArgs>]");
        commandExecutor.ExecuteNonQuery(@"DELETE FROM [Executions].[ActionExecution]");
        commandExecutor.ExecuteNonQuery(@"DELETE FROM [Executions].[AcquisitionTaskPlanExecution]");
        commandExecutor.ExecuteNonQuery(@"DELETE FROM [Executions].[WriteEventArgs]");
        commandExecutor.ExecuteNonQuery(@"DELETE FROM [Executions].[TransientErrorDetectionForMachineRetentionExecution]");
        commandExecutor.ExecuteNonQuery(@"DELETE FROM [Executions].[TransientErrorDetectionForActionDispatcherExecution]");
        commandExecutor.ExecuteNonQuery(@"DELETE FROM [Executions].[ServiceMessage]");
        commandExecutor.ExecuteNonQuery(@"DELETE FROM [Executions].[SensitiveValueMaskerState<WriteEventArgs>]");
        // ProcessExecutions sits between the masker-state and planned-execution tables in this
        // list; changing the order changes which table is emptied first.
        commandExecutor.ExecuteNonQuery(@"DELETE FROM [Executions].[ProcessExecutions]");
        commandExecutor.ExecuteNonQuery(@"DELETE FROM [Executions].[PlannedExecution<StepExecutionBase>]");
        commandExecutor.ExecuteNonQuery(@"DELETE FROM [Executions].[PlannedExecution<MachineExecution>]");
        commandExecutor.ExecuteNonQuery(@"DELETE FROM [Executions].[StepExecutionBase]");
        commandExecutor.ExecuteNonQuery(@"DELETE FROM [Executions].[SensitiveDataMaskState<WriteEventArgs>]");
        commandExecutor.ExecuteNonQuery(@"DELETE FROM [Executions].[ScriptExecution]");
        commandExecutor.ExecuteNonQuery(@"DELETE FROM [Executions].[MachineExecution]");
        commandExecutor.ExecuteNonQuery(@"DELETE FROM [Executions].[GuidanceForMachineRetentionExecution]");
        commandExecutor.ExecuteNonQuery(@"DELETE FROM [Executions].[GuidanceForActionDispatcherExecution]");
        commandExecutor.ExecuteNonQuery(@"DELETE FROM [Executions].[ScriptOutputFilterState]");
        commandExecutor.ExecuteNonQuery(@"DELETE FROM [Executions].[RetentionPolicyExecution]");
        commandExecutor.ExecuteNonQuery(@"DELETE FROM [Executions].[BaseDispatcherExecution]");
        commandExecutor.ExecuteNonQuery(@"DELETE FROM [Executions].[ServerActionHandlerExecution]");
        // Dispatcher and worker lease tables, like the rest, are emptied in full.
        commandExecutor.ExecuteNonQuery(@"DELETE FROM [Executions].[GuidanceForNewActionDispatcherExecution]");
        commandExecutor.ExecuteNonQuery(@"DELETE FROM [Executions].[BaseWorkerReleasingExecution]");
        commandExecutor.ExecuteNonQuery(@"DELETE FROM [Executions].[BaseWorkerLeasingExecution]");
        commandExecutor.ExecuteNonQuery(@"DELETE FROM [Executions].[UpdateMachinesInDeploymentExecution]");
        commandExecutor.ExecuteNonQuery(@"DELETE FROM [Executions].[HealthCheckExecution]");
        commandExecutor.ExecuteNonQuery(@"DELETE FROM [Executions].[BaseInterruptionExecution]");
        commandExecutor.ExecuteNonQuery(@"DELETE FROM [Executions].[ActionRetryExecution]");
        commandExecutor.ExecuteNonQuery(@"DELETE FROM [Executions].[BaseDelayExecution]");
        commandExecutor.ExecuteNonQuery(@"DELETE FROM [Executions].[ActionExecutorExecution]");
        commandExecutor.ExecuteNonQuery(@"DELETE FROM [Executions].[BaseScriptOutputActionExecution]");
        commandExecutor.ExecuteNonQuery(@"DELETE FROM [Executions].[BaseCalamariCommandExecution]");
        commandExecutor.ExecuteNonQuery(@"DELETE FROM [Executions].[CalamariExecution]");
        commandExecutor.ExecuteNonQuery(@"DELETE FROM [Executions].[KnownExecutionError]");
        commandExecutor.ExecuteNonQuery(@"DELETE FROM [Executions].[ParallelMachineExecution]");
        // Last table cleared; any Executions table missing from this list keeps its rows.
        commandExecutor.ExecuteNonQuery(@"DELETE FROM [Executions].[CurrentlyExecutingStepsExecution]");
    }
}
