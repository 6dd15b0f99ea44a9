/*
 * Empties the execution engine's stored state in SQL so no in-flight work survives the upgrade.
 * First it cancels resilient-pipeline server tasks that have not finished. Then it checks whether
 * the retention planning table exists and runs the matching list of DELETE statements over the
 * Executions schema. Finally it clears the NSB message tables. Each DELETE has no WHERE clause, so
 * every table it names ends up with no rows.
 */
using DbUp.Engine.Output;
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;

namespace Octopus.Upgraders.UpgradeScripts;

public class Script0560AddProcessExecutionIdToDeploymentTrace : UpgradeScript
{
    /// <summary>
    /// Export sets need no change for this upgrade, so the override does nothing.
    /// </summary>
    public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
    {
    }

    /// <summary>
    /// The steps run in this order: cancel tasks, clear execution tables, clear message tables.
    /// Only tasks in the states Executing, Cancelling, Queued or New on the V2Resilient pipeline
    /// are set to Canceled; finished tasks and tasks on other pipelines keep their state.
    /// </summary>
    public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
    {
        // Cancel these ones because they'll be smart enough to retry and jump to another node once
        // their current node is terminated.
        commandExecutor.ExecuteNonQuery(@"UPDATE s 
SET s.State = 'Canceled'
FROM dbo.ServerTask s
WHERE s.State IN ('Executing', 'Cancelling', 'Queued', 'New') AND s.ExecutionPipeline = 'V2Resilient'
");

        // COUNT(1) over sys.tables returns 0 when
        // Executions.PlannedExecution<MachineRetentionExecution> is absent and 1 when it exists.
        // The result picks which DELETE list runs, so the same script works whether or not that
        // table exists.
        if (commandExecutor
                .ExecuteScalar<int>(@"SELECT COUNT(1) FROM sys.tables T JOIN sys.schemas S on S.schema_id = T.schema_id where s.name = 'Executions' and T.name = 'PlannedExecution<MachineRetentionExecution>'") == 0)
        {
            // The list for a database without the retention planning table leaves out
            // RetentionParallelSlot, PlannedExecution<MachineRetentionExecution> and
            // ParallelRetentionExecution. A DELETE that names a missing table fails with an
            // invalid object name and stops the batch. Any table added here must exist in that
            // schema shape.
            commandExecutor.ExecuteNonQuery(@"DELETE FROM [Executions].[TaskLogState]
DELETE FROM [Executions].[StepsExecutionParallelSlot]
DELETE FROM [Executions].[ServiceMessageProperty]
DELETE FROM [Executions].[MachineRetentionExecution]
DELETE FROM [Executions].[MachineExecutionParallelSlot]
DELETE FROM [Executions].[DeferredActionArgs<WriteEventArgs>]
DELETE FROM [Executions].[ActionExecution]
DELETE FROM [Executions].[AcquisitionTaskPlanExecution]
DELETE FROM [Executions].[WriteEventArgs]
DELETE FROM [Executions].[TransientErrorDetectionForMachineRetentionExecution]
DELETE FROM [Executions].[TransientErrorDetectionForActionDispatcherExecution]
DELETE FROM [Executions].[ServiceMessage]
DELETE FROM [Executions].[SensitiveValueMaskerState<WriteEventArgs>]
DELETE FROM [Executions].[ProcessExecutions]
DELETE FROM [Executions].[PlannedExecution<StepExecutionBase>]
DELETE FROM [Executions].[PlannedExecution<MachineExecution>]
DELETE FROM [Executions].[StepExecutionBase]
DELETE FROM [Executions].[SensitiveDataMaskState<WriteEventArgs>]
DELETE FROM [Executions].[ScriptExecution]
DELETE FROM [Executions].[MachineExecution]
DELETE FROM [Executions].[GuidanceForMachineRetentionExecution]
DELETE FROM [Executions].[GuidanceForActionDispatcherExecution]
DELETE FROM [Executions].[ScriptOutputFilterState]
DELETE FROM [Executions].[RetentionPolicyExecution]
DELETE FROM [Executions].[BaseDispatcherExecution]
DELETE FROM [Executions].[ServerActionHandlerExecution]
DELETE FROM [Executions].[GuidanceForNewActionDispatcherExecution]
DELETE FROM [Executions].[BaseWorkerReleasingExecution]
DELETE FROM [Executions].[BaseWorkerLeasingExecution]
DELETE FROM [Executions].[UpdateMachinesInDeploymentExecution]
DELETE FROM [Executions].[HealthCheckExecution]
DELETE FROM [Executions].[BaseInterruptionExecution]
DELETE FROM [Executions].[ActionRetryExecution]
DELETE FROM [Executions].[ActionExecutorExecution]
DELETE FROM [Executions].[BaseScriptOutputActionExecution]
DELETE FROM [Executions].[BaseCalamariCommandExecution]
DELETE FROM [Executions].[CalamariExecution]
DELETE FROM [Executions].[KnownExecutionError]
DELETE FROM [Executions].[ParallelMachineExecution]
DELETE FROM [Executions].[CurrentlyExecutingStepsExecution]");
        }
        else
        {
            // The list for a database that has the retention planning table adds the three
            // retention tables the other branch omits. Every other table appears in both lists.
            // All statements run as one batch in the order written.
            commandExecutor.ExecuteNonQuery(@"DELETE FROM [Executions].[TaskLogState]
DELETE FROM [Executions].[StepsExecutionParallelSlot]
DELETE FROM [Executions].[ServiceMessageProperty]
DELETE FROM [Executions].[RetentionParallelSlot]
DELETE FROM [Executions].[MachineExecutionParallelSlot]
DELETE FROM [Executions].[DeferredActionArgs<WriteEventArgs>]
DELETE FROM [Executions].[ActionExecution]
DELETE FROM [Executions].[AcquisitionTaskPlanExecution]
DELETE FROM [Executions].[WriteEventArgs]
DELETE FROM [Executions].[TransientErrorDetectionForActionDispatcherExecution]
DELETE FROM [Executions].[ServiceMessage]
DELETE FROM [Executions].[SensitiveValueMaskerState<WriteEventArgs>]
DELETE FROM [Executions].[ProcessExecutions]
DELETE FROM [Executions].[PlannedExecution<StepExecutionBase>]
DELETE FROM [Executions].[PlannedExecution<MachineRetentionExecution>]
DELETE FROM [Executions].[PlannedExecution<MachineExecution>]
DELETE FROM [Executions].[StepExecutionBase]
DELETE FROM [Executions].[SensitiveDataMaskState<WriteEventArgs>]
DELETE FROM [Executions].[ScriptExecution]
DELETE FROM [Executions].[MachineRetentionExecution]
DELETE FROM [Executions].[MachineExecution]
DELETE FROM [Executions].[GuidanceForActionDispatcherExecution]
DELETE FROM [Executions].[TransientErrorDetectionForMachineRetentionExecution]
DELETE FROM [Executions].[ScriptOutputFilterState]
DELETE FROM [Executions].[BaseDispatcherExecution]
DELETE FROM [Executions].[ServerActionHandlerExecution]
DELETE FROM [Executions].[GuidanceForNewActionDispatcherExecution]
DELETE FROM [Executions].[GuidanceForMachineRetentionExecution]
DELETE FROM [Executions].[BaseWorkerReleasingExecution]
DELETE FROM [Executions].[BaseWorkerLeasingExecution]
DELETE FROM [Executions].[UpdateMachinesInDeploymentExecution]
DELETE FROM [Executions].[RetentionPolicyExecution]
DELETE FROM [Executions].[HealthCheckExecution]
DELETE FROM [Executions].[BaseInterruptionExecution]
DELETE FROM [Executions].[ActionRetryExecution]
DELETE FROM [Executions].[ActionExecutorExecution]
DELETE FROM [Executions].[BaseScriptOutputActionExecution]
DELETE FROM [Executions].[BaseCalamariCommandExecution]
DELETE FROM [Executions].[CalamariExecution]
DELETE FROM [Executions].[KnownExecutionError]
DELETE FROM [Executions].[ParallelRetentionExecution]
DELETE FROM [Executions].[ParallelMachineExecution]
DELETE FROM [Executions].[CurrentlyExecutingStepsExecution]");
        }

        // The message tables are emptied, including their .Delayed variants and
        // SubscriptionRouting, so they end up empty together with the execution state deleted
        // above.
        commandExecutor.ExecuteNonQuery("DELETE FROM [NSB].[ExecutionsEndpoint]");
        commandExecutor.ExecuteNonQuery("DELETE FROM [NSB].[ExecutionsEndpoint.Delayed]");
        commandExecutor.ExecuteNonQuery("DELETE FROM [NSB].[CoreEndpoint]");
        commandExecutor.ExecuteNonQuery("DELETE FROM [NSB].[CoreEndpoint.Delayed]");
        commandExecutor.ExecuteNonQuery("DELETE FROM [NSB].[SubscriptionRouting]");
    }
}
