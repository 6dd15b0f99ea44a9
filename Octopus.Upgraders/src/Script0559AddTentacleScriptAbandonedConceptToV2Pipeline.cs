/*
 * Cancels every unfinished task on the V2Resilient pipeline, then empties the listed tables in the
 * Executions schema and the NSB schema; export sets stay unchanged. The only control flow is
 * UpgradeSql, which runs one ExecuteNonQuery per statement in a fixed order: first the task
 * update, then one unfiltered DELETE per table. If foreign keys link any of these tables, a row
 * must be deleted before the row it points to, so moving a DELETE earlier or later can make it
 * fail.
 */
using DbUp.Engine.Output;
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;

namespace Octopus.Upgraders.UpgradeScripts
{
    public class Script0559AddTentacleScriptAbandonedConceptToV2Pipeline : UpgradeScript
    {
        /// <summary>
        /// No-op: the export set needs no change for this upgrade.
        /// </summary>
        public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
        {
        }

        public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
        {
            // Only tasks that are both in one of these four states and on the V2Resilient pipeline
            // change. For example, a Queued V2Resilient task becomes Canceled, while a V2Resilient
            // task already in Success, or an Executing task on another pipeline, keeps its state.
            var updateServerTasks = @"UPDATE s 
SET s.State = 'Canceled'
FROM dbo.ServerTask s
WHERE s.State IN ('Executing', 'Cancelling', 'Queued', 'New') AND s.ExecutionPipeline = 'V2Resilient'
";
            // This runs before any execution rows are removed, so no V2Resilient task is left in a
            // running or pending state once the Executions tables are empty.
            commandExecutor.ExecuteNonQuery(updateServerTasks);

            // None of these DELETEs has a WHERE clause. Every row goes, including rows for
            // finished tasks or other pipelines, not only rows for the tasks canceled above.
            var clearInFlightExecutions = @"DELETE FROM [Executions].[TaskLogState]";
            commandExecutor.ExecuteNonQuery(clearInFlightExecutions);

            var clearInFlightStepsExecutionParallelSlot = @"DELETE FROM [Executions].[StepsExecutionParallelSlot]";
            commandExecutor.ExecuteNonQuery(clearInFlightStepsExecutionParallelSlot);

            var clearInFlightServiceMessageProperty = @"DELETE FROM [Executions].[ServiceMessageProperty]";
            commandExecutor.ExecuteNonQuery(clearInFlightServiceMessageProperty);

            var clearInFlightRetentionParallelSlot = @"DELETE FROM [Executions].[RetentionParallelSlot]";
            commandExecutor.ExecuteNonQuery(clearInFlightRetentionParallelSlot);

            var clearInFlightMachineExecutionParallelSlot = @"DELETE FROM [Executions].[MachineExecutionParallelSlot]";
            commandExecutor.ExecuteNonQuery(clearInFlightMachineExecutionParallelSlot);

            // The table name itself contains angle brackets, so it only parses inside square
            // brackets. The same applies to the other names built around <...>.
            var clearInFlightDeferredActionArgsWriteEventArgs = @"DELETE FROM [Executions].[DeferredActionArgs<WriteEventArgs>]";
            commandExecutor.ExecuteNonQuery(clearInFlightDeferredActionArgsWriteEventArgs);

            var clearInFlightActionExecution = @"DELETE FROM [Executions].[ActionExecution]";
            commandExecutor.ExecuteNonQuery(clearInFlightActionExecution);

            var clearInFlightAcquisitionTaskPlanExecution = @"DELETE FROM [Executions].[AcquisitionTaskPlanExecution]";
            commandExecutor.ExecuteNonQuery(clearInFlightAcquisitionTaskPlanExecution);

            var clearInFlightWriteEventArgs = @"DELETE FROM [Executions].[WriteEventArgs]";
            commandExecutor.ExecuteNonQuery(clearInFlightWriteEventArgs);

            var clearInFlightTransientErrorDetectionForActionDispatcherExecution = @"DELETE FROM [Executions].[TransientErrorDetectionForActionDispatcherExecution]";
            commandExecutor.ExecuteNonQuery(clearInFlightTransientErrorDetectionForActionDispatcherExecution);

            var clearInFlightServiceMessage = @"DELETE FROM [Executions].[ServiceMessage]";
            commandExecutor.ExecuteNonQuery(clearInFlightServiceMessage);

            var clearInFlightSensitiveValueMaskerStateWriteEventArgs = @"DELETE FROM [Executions].[SensitiveValueMaskerState<WriteEventArgs>]";
            commandExecutor.ExecuteNonQuery(clearInFlightSensitiveValueMaskerStateWriteEventArgs);

            // The tables that follow are cleared in the listed order. If a foreign key requires
            // it, changing the order can cause a constraint error partway through the script.
            var clearInFlightProcessExecutions = @"DELETE FROM [Executions].[ProcessExecutions]";
            commandExecutor.ExecuteNonQuery(clearInFlightProcessExecutions);

            // The three PlannedExecution<...> tables are emptied before StepExecutionBase,
            // MachineRetentionExecution and MachineExecution, the tables whose names they embed.
            var clearInFlightPlannedExecutionStepExecutionBase = @"DELETE FROM [Executions].[PlannedExecution<StepExecutionBase>]";
            commandExecutor.ExecuteNonQuery(clearInFlightPlannedExecutionStepExecutionBase);

            var clearInFlightPlannedExecutionMachineRetentionExecution = @"DELETE FROM [Executions].[PlannedExecution<MachineRetentionExecution>]";
            commandExecutor.ExecuteNonQuery(clearInFlightPlannedExecutionMachineRetentionExecution);

            var clearInFlightPlannedExecutionMachineExecution = @"DELETE FROM [Executions].[PlannedExecution<MachineExecution>]";
            commandExecutor.ExecuteNonQuery(clearInFlightPlannedExecutionMachineExecution);

            var clearInFlightStepExecutionBase = @"DELETE FROM [Executions].[StepExecutionBase]";
            commandExecutor.ExecuteNonQuery(clearInFlightStepExecutionBase);

            var clearInFlightSensitiveDataMaskStateWriteEventArgs = @"DELETE FROM [Executions].[SensitiveDataMaskState<WriteEventArgs>]";
            commandExecutor.ExecuteNonQuery(clearInFlightSensitiveDataMaskStateWriteEventArgs);

            var clearInFlightScriptExecution = @"DELETE FROM [Executions].[ScriptExecution]";
            commandExecutor.ExecuteNonQuery(clearInFlightScriptExecution);

            var clearInFlightMachineRetentionExecution = @"DELETE FROM [Executions].[MachineRetentionExecution]";
            commandExecutor.ExecuteNonQuery(clearInFlightMachineRetentionExecution);

            var clearInFlightMachineExecution = @"DELETE FROM [Executions].[MachineExecution]";
            commandExecutor.ExecuteNonQuery(clearInFlightMachineExecution);

            var clearInFlightGuidanceForActionDispatcherExecution = @"DELETE FROM [Executions].[GuidanceForActionDispatcherExecution]";
            commandExecutor.ExecuteNonQuery(clearInFlightGuidanceForActionDispatcherExecution);

            var clearInFlightTransientErrorDetectionForMachineRetentionExecution = @"DELETE FROM [Executions].[TransientErrorDetectionForMachineRetentionExecution]";
            commandExecutor.ExecuteNonQuery(clearInFlightTransientErrorDetectionForMachineRetentionExecution);

            var clearInFlightScriptOutputFilterState = @"DELETE FROM [Executions].[ScriptOutputFilterState]";
            commandExecutor.ExecuteNonQuery(clearInFlightScriptOutputFilterState);

            var clearInFlightBaseDispatcherExecution = @"DELETE FROM [Executions].[BaseDispatcherExecution]";
            commandExecutor.ExecuteNonQuery(clearInFlightBaseDispatcherExecution);

            var clearInFlightServerActionHandlerExecution = @"DELETE FROM [Executions].[ServerActionHandlerExecution]";
            commandExecutor.ExecuteNonQuery(clearInFlightServerActionHandlerExecution);

            var clearInFlightGuidanceForNewActionDispatcherExecution = @"DELETE FROM [Executions].[GuidanceForNewActionDispatcherExecution]";
            commandExecutor.ExecuteNonQuery(clearInFlightGuidanceForNewActionDispatcherExecution);

            var clearInFlightGuidanceForMachineRetentionExecution = @"DELETE FROM [Executions].[GuidanceForMachineRetentionExecution]";
            commandExecutor.ExecuteNonQuery(clearInFlightGuidanceForMachineRetentionExecution);

            var clearInFlightBaseWorkerReleasingExecution = @"DELETE FROM [Executions].[BaseWorkerReleasingExecution]";
            commandExecutor.ExecuteNonQuery(clearInFlightBaseWorkerReleasingExecution);

            var clearInFlightBaseWorkerLeasingExecution = @"DELETE FROM [Executions].[BaseWorkerLeasingExecution]";
            commandExecutor.ExecuteNonQuery(clearInFlightBaseWorkerLeasingExecution);

            var clearInFlightUpdateMachinesInDeploymentExecution = @"DELETE FROM [Executions].[UpdateMachinesInDeploymentExecution]";
            commandExecutor.ExecuteNonQuery(clearInFlightUpdateMachinesInDeploymentExecution);

            var clearInFlightRetentionPolicyExecution = @"DELETE FROM [Executions].[RetentionPolicyExecution]";
            commandExecutor.ExecuteNonQuery(clearInFlightRetentionPolicyExecution);

            var clearInFlightHealthCheckExecution = @"DELETE FROM [Executions].[HealthCheckExecution]";
            commandExecutor.ExecuteNonQuery(clearInFlightHealthCheckExecution);

            var clearInFlightBaseInterruptionExecution = @"DELETE FROM [Executions].[BaseInterruptionExecution]";
            commandExecutor.ExecuteNonQuery(clearInFlightBaseInterruptionExecution);

            var clearInFlightActionRetryExecution = @"DELETE FROM [Executions].[ActionRetryExecution]";
            commandExecutor.ExecuteNonQuery(clearInFlightActionRetryExecution);

            var clearInFlightActionExecutorExecution = @"DELETE FROM [Executions].[ActionExecutorExecution]";
            commandExecutor.ExecuteNonQuery(clearInFlightActionExecutorExecution);

            var clearInFlightBaseScriptOutputActionExecution = @"DELETE FROM [Executions].[BaseScriptOutputActionExecution]";
            commandExecutor.ExecuteNonQuery(clearInFlightBaseScriptOutputActionExecution);

            var clearInFlightBaseCalamariCommandExecution = @"DELETE FROM [Executions].[BaseCalamariCommandExecution]";
            commandExecutor.ExecuteNonQuery(clearInFlightBaseCalamariCommandExecution);

            // CalamariExecution is emptied after AcquisitionTaskPlanExecution, which Script0558
            // shows once held a foreign key column pointing at it.
            var clearInFlightCalamariExecution = @"DELETE FROM [Executions].[CalamariExecution]";
            commandExecutor.ExecuteNonQuery(clearInFlightCalamariExecution);

            var clearInFlightKnownExecutionError = @"DELETE FROM [Executions].[KnownExecutionError]";
            commandExecutor.ExecuteNonQuery(clearInFlightKnownExecutionError);

            var clearInFlightParallelRetentionExecution = @"DELETE FROM [Executions].[ParallelRetentionExecution]";
            commandExecutor.ExecuteNonQuery(clearInFlightParallelRetentionExecution);

            var clearInFlightParallelMachineExecution = @"DELETE FROM [Executions].[ParallelMachineExecution]";
            commandExecutor.ExecuteNonQuery(clearInFlightParallelMachineExecution);

            var clearInFlightCurrentlyExecutingStepsExecution = @"DELETE FROM [Executions].[CurrentlyExecutingStepsExecution]";
            commandExecutor.ExecuteNonQuery(clearInFlightCurrentlyExecutingStepsExecution);

            // Once the execution tables are empty, the NSB tables are emptied as well: each
            // endpoint table, then its .Delayed table. The dot in those names is why they must
            // stay bracketed.
            var clearInFlightMessages = @"DELETE FROM [NSB].[ExecutionsEndpoint]";
            commandExecutor.ExecuteNonQuery(clearInFlightMessages);

            var clearInFlightMessagesDelayed = @"DELETE FROM [NSB].[ExecutionsEndpoint.Delayed]";
            commandExecutor.ExecuteNonQuery(clearInFlightMessagesDelayed);

            var clearInFlightMessagesCoreEndpoint = @"DELETE FROM [NSB].[CoreEndpoint]";
            commandExecutor.ExecuteNonQuery(clearInFlightMessagesCoreEndpoint);

            var clearInFlightMessagesCoreEndpointDelayed = @"DELETE FROM [NSB].[CoreEndpoint.Delayed]";
            commandExecutor.ExecuteNonQuery(clearInFlightMessagesCoreEndpointDelayed);

            // SubscriptionRouting is emptied of all rows too, so nothing left in the NSB schema
            // carries over from before the upgrade.
            var clearSubscriptionRoutingTable = @"DELETE FROM [NSB].[SubscriptionRouting]";
            commandExecutor.ExecuteNonQuery(clearSubscriptionRoutingTable);
        }
    }
}
