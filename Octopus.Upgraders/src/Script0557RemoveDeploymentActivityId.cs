/*
 * Cancels unfinished V2Resilient server tasks, empties the listed Executions tables and the NSB
 * message tables, and then removes the DeploymentActivityId column from ProcessExecutions. Because
 * ProcessExecutions is emptied first, the column is dropped from an empty table. Export sets are
 * left unchanged.
 */
using DbUp.Engine.Output;
using Octopus.Core.Initialization;
using Octopus.Upgraders.CommonUpgraders;
using Octopus.Upgraders.ExportSet;

namespace Octopus.Upgraders.UpgradeScripts
{
    public class Script0557RemoveDeploymentActivityId : UpgradeScript
    {
        /// <summary>
        /// Empty, so export sets pass through unchanged.
        /// </summary>
        public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
        {
        }

        public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
        {
            // always cancel any currently running tasks on the resilient execution pipeline
            commandExecutor.ExecuteNonQuery(@"UPDATE s 
SET s.State = 'Canceled'
FROM dbo.ServerTask s
WHERE s.State IN ('Executing', 'Cancelling', 'Queued', 'New') AND s.ExecutionPipeline = 'V2Resilient'
");
            // always clear Executions
            commandExecutor.ExecuteNonQuery(@"DELETE FROM [Executions].[TaskLogState]");
            // Statements run one at a time in this order. Where a foreign key without cascade
            // links two of these tables, the referencing table has to be emptied first, or the
            // delete fails on the rows still pointing at it.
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
            // Emptying ProcessExecutions here means the DROP COLUMN at the end discards no row
            // values beyond those this wipe already removed.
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
            // ActionRetryExecution, ActionExecutorExecution, BaseScriptOutputActionExecution,
            // BaseCalamariCommandExecution and CalamariExecution are emptied in this order. Per
            // the keys created in Script0555CommonActionExecutionOrchestration, each of these
            // tables references one deleted after it, and none of those keys cascades. Swapping a
            // referencing table with the one it points at would make the delete fail.
            commandExecutor.ExecuteNonQuery(@"DELETE FROM [Executions].[ActionRetryExecution]");
            commandExecutor.ExecuteNonQuery(@"DELETE FROM [Executions].[ActionExecutorExecution]");
            commandExecutor.ExecuteNonQuery(@"DELETE FROM [Executions].[BaseScriptOutputActionExecution]");
            commandExecutor.ExecuteNonQuery(@"DELETE FROM [Executions].[BaseCalamariCommandExecution]");
            commandExecutor.ExecuteNonQuery(@"DELETE FROM [Executions].[CalamariExecution]");
            commandExecutor.ExecuteNonQuery(@"DELETE FROM [Executions].[KnownExecutionError]");
            commandExecutor.ExecuteNonQuery(@"DELETE FROM [Executions].[ParallelRetentionExecution]");
            commandExecutor.ExecuteNonQuery(@"DELETE FROM [Executions].[ParallelMachineExecution]");
            commandExecutor.ExecuteNonQuery(@"DELETE FROM [Executions].[CurrentlyExecutingStepsExecution]");
            
            // always clear out any currently pending NSB messages
            commandExecutor.ExecuteNonQuery(@"DELETE FROM [NSB].[ExecutionsEndpoint]");
            // The delayed tables are cleared alongside the main queues, so no message held for
            // later delivery survives either.
            commandExecutor.ExecuteNonQuery(@"DELETE FROM [NSB].[ExecutionsEndpoint.Delayed]");
            commandExecutor.ExecuteNonQuery(@"DELETE FROM [NSB].[CoreEndpoint]");
            commandExecutor.ExecuteNonQuery(@"DELETE FROM [NSB].[CoreEndpoint.Delayed]");
            commandExecutor.ExecuteNonQuery(@"DELETE FROM [NSB].[SubscriptionRouting]");

            // Next we will drop the DeploymentActivityId column from the database
            commandExecutor.ExecuteNonQuery(@"DECLARE @var0 sysname;
SELECT @var0 = [d].[name]
FROM [sys].[default_constraints] [d]
INNER JOIN [sys].[columns] [c] ON [d].[parent_column_id] = [c].[column_id] AND [d].[parent_object_id] = [c].[object_id]
WHERE ([d].[parent_object_id] = OBJECT_ID(N'[Executions].[ProcessExecutions]') AND [c].[name] = N'DeploymentActivityId');
IF @var0 IS NOT NULL EXEC(N'ALTER TABLE [Executions].[ProcessExecutions] DROP CONSTRAINT [' + @var0 + '];');
ALTER TABLE [Executions].[ProcessExecutions] DROP COLUMN [DeploymentActivityId];");
        }
    }
}
