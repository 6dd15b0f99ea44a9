/*
 * Adds a TargetManifest column to dispatcher executions after clearing out all in-flight state of
 * the V2Resilient execution pipeline. Server tasks of that pipeline that are still new, queued,
 * executing or cancelling are marked Canceled. Every row of the Executions tables and of the
 * listed NSB tables is then deleted. Finally the nullable column is added to the now empty
 * BaseDispatcherExecution table. The export set is left unchanged.
 */
using DbUp.Engine.Output;
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;

namespace Octopus.Upgraders.UpgradeScripts;

public class Script0552AddTargetManifestToNewActionDispatcherExecution : UpgradeScript
{
    public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
    {
    }

    /// <summary>
    /// No execution state survives this upgrade; of the affected tasks only their ServerTask rows
    /// remain, marked Canceled.
    /// </summary>
    public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
    {
        // Only V2Resilient tasks in the four listed non-terminal states are touched, while
        // finished tasks and tasks of other pipelines keep their state. This runs before the
        // deletes, so no such task is left active with its execution rows gone.
        commandExecutor.ExecuteNonQuery(@"UPDATE s 
SET s.State = 'Canceled'
FROM dbo.ServerTask s
WHERE s.State IN ('Executing', 'Cancelling', 'Queued', 'New') AND s.ExecutionPipeline = 'V2Resilient'
");

        // Deletes run one table per call, in an order where referencing rows go before the rows
        // they reference. For example, RetentionParallelSlot is cleared before
        // PlannedExecution<MachineRetentionExecution>, then MachineRetentionExecution,
        // TransientErrorDetectionForMachineRetentionExecution,
        // GuidanceForMachineRetentionExecution and RetentionPolicyExecution.
        commandExecutor.ExecuteNonQuery(@"DELETE FROM [Executions].[TaskLogState]");
        commandExecutor.ExecuteNonQuery(@"DELETE FROM [Executions].[StepsExecutionParallelSlot]");
        commandExecutor.ExecuteNonQuery(@"DELETE FROM [Executions].[ServiceMessageProperty]");
        commandExecutor.ExecuteNonQuery(@"DELETE FROM [Executions].[RetentionParallelSlot]");
        commandExecutor.ExecuteNonQuery(@"DELETE FROM [Executions].[MachineExecutionParallelSlot]");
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
        // BaseDispatcherExecution is emptied before GuidanceForNewActionDispatcherExecution, which
        // in turn goes before ActionRetryExecution and BaseActionExecutorExecution, following the
        // foreign key chain between them.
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
        // KnownExecutionError, like StepExecutionBase above, references ParallelRetentionExecution
        // and so is cleared before it.
        commandExecutor.ExecuteNonQuery(@"DELETE FROM [Executions].[KnownExecutionError]");
        commandExecutor.ExecuteNonQuery(@"DELETE FROM [Executions].[ParallelRetentionExecution]");
        commandExecutor.ExecuteNonQuery(@"DELETE FROM [Executions].[ParallelMachineExecution]");
        commandExecutor.ExecuteNonQuery(@"DELETE FROM [Executions].[CurrentlyExecutingStepsExecution]");
        // The NSB endpoint tables, their .Delayed counterparts and SubscriptionRouting are emptied
        // as well.
        commandExecutor.ExecuteNonQuery(@"DELETE FROM [NSB].[ExecutionsEndpoint]");
        commandExecutor.ExecuteNonQuery(@"DELETE FROM [NSB].[ExecutionsEndpoint.Delayed]");
        commandExecutor.ExecuteNonQuery(@"DELETE FROM [NSB].[CoreEndpoint]");
        commandExecutor.ExecuteNonQuery(@"DELETE FROM [NSB].[CoreEndpoint.Delayed]");
        commandExecutor.ExecuteNonQuery(@"DELETE FROM [NSB].[SubscriptionRouting]");
        
        // Because the table has just been emptied, adding the nullable column rewrites no data.
        commandExecutor.ExecuteNonQuery(@"ALTER TABLE [Executions].[BaseDispatcherExecution] ADD [TargetManifest] nvarchar(max) NULL;");
    }
}
