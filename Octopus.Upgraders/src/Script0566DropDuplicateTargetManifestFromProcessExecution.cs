/*
 * Cancels every unfinished server task that runs on the V2Resilient pipeline, then empties the NSB
 * queue, subscription and saga tables and a long list of Executions state tables. Only UpgradeSql
 * does work; the export-set step leaves exported data unchanged. Cancellation runs before any
 * delete, and every statement is a separate ExecuteNonQuery call run in the order written.
 */
using DbUp.Engine.Output;
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;

namespace Octopus.Upgraders.UpgradeScripts;

public class Script0566DropDuplicateTargetManifestFromProcessExecution : UpgradeScript
{
    /// <summary>
    /// Empty, so export sets pass through unchanged.
    /// </summary>
    public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
    {
    }

    public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
    {
        // Matches the four non-final states New, Queued, Executing and Cancelling. For example, a
        // Queued task on V2Resilient becomes Canceled, while an Executing task on another
        // pipeline, or a V2Resilient task that has already finished, is left as it is. Cancelling
        // tasks are forced straight to Canceled.
        commandExecutor.ExecuteNonQuery(@"UPDATE s 
SET s.State = 'Canceled'
FROM dbo.ServerTask s
WHERE s.State IN ('Executing', 'Cancelling', 'Queued', 'New') AND s.ExecutionPipeline = 'V2Resilient'
");
        //These messages might be mid-flight but will get dropped when the task is cancelled. We can delete the persisted messages from prior to the task being altered. 
        
        commandExecutor.ExecuteNonQuery(@"DELETE FROM [NSB].[ExecutionsEndpoint]");
        // Each endpoint's queue table is cleared together with its .Delayed companion, so neither
        // immediate nor delayed messages remain.
        commandExecutor.ExecuteNonQuery(@"DELETE FROM [NSB].[ExecutionsEndpoint.Delayed]");
        commandExecutor.ExecuteNonQuery(@"DELETE FROM [NSB].[CoreEndpoint]");
        commandExecutor.ExecuteNonQuery(@"DELETE FROM [NSB].[CoreEndpoint.Delayed]");
        commandExecutor.ExecuteNonQuery(@"DELETE FROM [NSB].[AtMostOnceExecutionsEndpoint]");
        commandExecutor.ExecuteNonQuery(@"DELETE FROM [NSB].[AtMostOnceExecutionsEndpoint.Delayed]");
        commandExecutor.ExecuteNonQuery(@"DELETE FROM [NSB].[LowDbUsageExecutionsEndpoint]");
        commandExecutor.ExecuteNonQuery(@"DELETE FROM [NSB].[LowDbUsageExecutionsEndpoint.Delayed]");
        // Clearing SubscriptionRouting removes every stored subscription row, not only rows tied
        // to the cancelled tasks.
        commandExecutor.ExecuteNonQuery(@"DELETE FROM [NSB].[SubscriptionRouting]");
        // The saga table is emptied along with the queues, so no saga row is left waiting for a
        // message that has just been deleted.
        commandExecutor.ExecuteNonQuery(@"DELETE FROM [NSB].[ExecutionsEndpoint_ProcessExecutionSaga]");
        
        
        // From here every DELETE lacks a WHERE clause, so each Executions table is emptied
        // outright rather than trimmed to the tasks cancelled above; the server tasks themselves
        // stay in dbo.ServerTask.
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
        // ProcessExecutions is cleared partway through the list, after ActionExecution and before
        // StepExecutionBase and MachineExecution, since the statements run strictly in the order
        // written.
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
        // The list ends with CurrentlyExecutingStepsExecution; any state table not named in this
        // sequence keeps its rows.
        commandExecutor.ExecuteNonQuery(@"DELETE FROM [Executions].[CurrentlyExecutingStepsExecution]");
    }
}
