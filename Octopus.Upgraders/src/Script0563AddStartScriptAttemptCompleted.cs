/*
 * Cancels the V2Resilient server tasks that are still active and empties the NSB queues, including
 * the AtMostOnceExecutionsEndpoint ones. It empties the Executions tables in a single batch, then
 * adds a non-null StartScriptAttemptCompleted bit column to ScriptExecution. The export set is
 * left unchanged.
 */
using DbUp.Engine;
using DbUp.Engine.Output;
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;
using Octopus.Versioning;

namespace Octopus.Upgraders.UpgradeScripts;

public class Script0563AddStartScriptAttemptCompleted : UpgradeScript
{
    public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
    {
    }

    public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
    {
        // Only tasks in Executing, Cancelling, Queued or New on the V2Resilient pipeline become
        // Canceled. This happens before their execution data is deleted.
        commandExecutor.ExecuteNonQuery(@"UPDATE s 
SET s.State = 'Canceled'
FROM dbo.ServerTask s
WHERE s.State IN ('Executing', 'Cancelling', 'Queued', 'New') AND s.ExecutionPipeline = 'V2Resilient'
");
        // The AtMostOnceExecutionsEndpoint queue and its delayed table are cleared as well as the
        // endpoints below.
        commandExecutor.ExecuteNonQuery("DELETE FROM [NSB].[AtMostOnceExecutionsEndpoint]");
        commandExecutor.ExecuteNonQuery("DELETE FROM [NSB].[AtMostOnceExecutionsEndpoint.Delayed]");

        commandExecutor.ExecuteNonQuery("DELETE FROM [NSB].[ExecutionsEndpoint]");
        commandExecutor.ExecuteNonQuery("DELETE FROM [NSB].[ExecutionsEndpoint.Delayed]");

        commandExecutor.ExecuteNonQuery("DELETE FROM [NSB].[CoreEndpoint]");
        commandExecutor.ExecuteNonQuery("DELETE FROM [NSB].[CoreEndpoint.Delayed]");

        commandExecutor.ExecuteNonQuery("DELETE FROM [NSB].[SubscriptionRouting]");
        
        // All these DELETEs go to the server as one command text and run in the listed order. A
        // failure partway leaves the earlier tables already emptied unless an outer transaction
        // rolls them back. ScriptExecution is emptied here, before its column is added.
        commandExecutor.ExecuteNonQuery(@"DELETE FROM [Executions].[TaskLogState]
DELETE FROM [Executions].[StepsExecutionParallelSlot]
DELETE FROM [Executions].[ServiceMessageProperty]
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
DELETE FROM [Executions].[ParallelMachineExecution]
DELETE FROM [Executions].[CurrentlyExecutingStepsExecution]
DELETE FROM [Executions].[BaseDelayExecution]");

        // The named default constraint fills existing rows with 0, which lets the column be NOT
        // NULL. Removing the column later requires dropping
        // DF_ScriptExecution_StartScriptAttemptCompleted first.
        commandExecutor.ExecuteNonQuery(
            @"ALTER TABLE [Executions].[ScriptExecution] ADD [StartScriptAttemptCompleted] bit NOT NULL CONSTRAINT DF_ScriptExecution_StartScriptAttemptCompleted DEFAULT CAST(0 AS bit);");
    }
}
