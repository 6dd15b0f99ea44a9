/*
 * Cancels the V2Resilient server tasks that are still active. It then empties the NSB queues, the
 * process-execution saga table and the Executions schema tables. Finally it creates
 * dbo.ServerTaskProcessExecution, which pairs a server task with a process execution. Unique
 * indexes on both id columns make that pairing one-to-one, and the export set is left unchanged.
 */
using DbUp.Engine;
using DbUp.Engine.Output;
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;
using Octopus.Versioning;

namespace Octopus.Upgraders.UpgradeScripts;

public class Script0564CreateServerTaskProcessExecutionTable : UpgradeScript
{
    public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
    {
    }

    public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
    {
        // Sets Canceled only on tasks in Executing, Cancelling, Queued or New whose
        // ExecutionPipeline is V2Resilient. It runs first so no active task is left pointing at
        // execution data that is deleted below.
        commandExecutor.ExecuteNonQuery(@"UPDATE s 
SET s.State = 'Canceled'
FROM dbo.ServerTask s
WHERE s.State IN ('Executing', 'Cancelling', 'Queued', 'New') AND s.ExecutionPipeline = 'V2Resilient'
");
        // Clears the main and delayed queues for both endpoints, plus SubscriptionRouting, so no
        // queued message survives for the executions removed here.
        commandExecutor.ExecuteNonQuery("DELETE FROM [NSB].[ExecutionsEndpoint]");
        commandExecutor.ExecuteNonQuery("DELETE FROM [NSB].[ExecutionsEndpoint.Delayed]");

        commandExecutor.ExecuteNonQuery("DELETE FROM [NSB].[CoreEndpoint]");
        commandExecutor.ExecuteNonQuery("DELETE FROM [NSB].[CoreEndpoint.Delayed]");

        commandExecutor.ExecuteNonQuery("DELETE FROM [NSB].[SubscriptionRouting]");

        // This saga table is created by Script0563AddProcessExecutionSaga. A DELETE against a
        // table that does not exist raises an error, so this script depends on that one having
        // run.
        commandExecutor.ExecuteNonQuery("DELETE FROM [NSB].[ExecutionsEndpoint_ProcessExecutionSaga]");

        // Each table is emptied by its own command, in the order listed. Every row is removed, but
        // the table structure stays.
        commandExecutor.ExecuteNonQuery("DELETE FROM [Executions].[TaskLogState]");
        commandExecutor.ExecuteNonQuery("DELETE FROM [Executions].[StepsExecutionParallelSlot]");
        commandExecutor.ExecuteNonQuery("DELETE FROM [Executions].[ServiceMessageProperty]");
        commandExecutor.ExecuteNonQuery("DELETE FROM [Executions].[MachineRetentionExecution]");
        commandExecutor.ExecuteNonQuery("DELETE FROM [Executions].[MachineExecutionParallelSlot]");
        commandExecutor.ExecuteNonQuery("DELETE FROM [Executions].[DeferredActionArgs<WriteEventArgs>]");
        commandExecutor.ExecuteNonQuery("DELETE FROM [Executions].[ActionExecution]");
        commandExecutor.ExecuteNonQuery("DELETE FROM [Executions].[AcquisitionTaskPlanExecution]");
        commandExecutor.ExecuteNonQuery("DELETE FROM [Executions].[WriteEventArgs]");
        commandExecutor.ExecuteNonQuery("DELETE FROM [Executions].[TransientErrorDetectionForMachineRetentionExecution]");
        commandExecutor.ExecuteNonQuery("DELETE FROM [Executions].[TransientErrorDetectionForActionDispatcherExecution]");
        commandExecutor.ExecuteNonQuery("DELETE FROM [Executions].[ServiceMessage]");
        commandExecutor.ExecuteNonQuery("DELETE FROM [Executions].[SensitiveValueMaskerState<WriteEventArgs>]");
        commandExecutor.ExecuteNonQuery("DELETE FROM [Executions].[ProcessExecutions]");
        commandExecutor.ExecuteNonQuery("DELETE FROM [Executions].[PlannedExecution<StepExecutionBase>]");
        commandExecutor.ExecuteNonQuery("DELETE FROM [Executions].[PlannedExecution<MachineExecution>]");
        commandExecutor.ExecuteNonQuery("DELETE FROM [Executions].[StepExecutionBase]");
        commandExecutor.ExecuteNonQuery("DELETE FROM [Executions].[SensitiveDataMaskState<WriteEventArgs>]");
        commandExecutor.ExecuteNonQuery("DELETE FROM [Executions].[ScriptExecution]");
        commandExecutor.ExecuteNonQuery("DELETE FROM [Executions].[MachineExecution]");
        commandExecutor.ExecuteNonQuery("DELETE FROM [Executions].[GuidanceForMachineRetentionExecution]");
        commandExecutor.ExecuteNonQuery("DELETE FROM [Executions].[GuidanceForActionDispatcherExecution]");
        commandExecutor.ExecuteNonQuery("DELETE FROM [Executions].[ScriptOutputFilterState]");
        commandExecutor.ExecuteNonQuery("DELETE FROM [Executions].[RetentionPolicyExecution]");
        commandExecutor.ExecuteNonQuery("DELETE FROM [Executions].[BaseDispatcherExecution]");
        commandExecutor.ExecuteNonQuery("DELETE FROM [Executions].[ServerActionHandlerExecution]");
        commandExecutor.ExecuteNonQuery("DELETE FROM [Executions].[GuidanceForNewActionDispatcherExecution]");
        commandExecutor.ExecuteNonQuery("DELETE FROM [Executions].[BaseWorkerReleasingExecution]");
        commandExecutor.ExecuteNonQuery("DELETE FROM [Executions].[BaseWorkerLeasingExecution]");
        commandExecutor.ExecuteNonQuery("DELETE FROM [Executions].[UpdateMachinesInDeploymentExecution]");
        commandExecutor.ExecuteNonQuery("DELETE FROM [Executions].[HealthCheckExecution]");
        commandExecutor.ExecuteNonQuery("DELETE FROM [Executions].[BaseInterruptionExecution]");
        commandExecutor.ExecuteNonQuery("DELETE FROM [Executions].[ActionRetryExecution]");
        commandExecutor.ExecuteNonQuery("DELETE FROM [Executions].[BaseDelayExecution]");
        commandExecutor.ExecuteNonQuery("DELETE FROM [Executions].[ActionExecutorExecution]");
        commandExecutor.ExecuteNonQuery("DELETE FROM [Executions].[BaseScriptOutputActionExecution]");
        commandExecutor.ExecuteNonQuery("DELETE FROM [Executions].[BaseCalamariCommandExecution]");
        commandExecutor.ExecuteNonQuery("DELETE FROM [Executions].[CalamariExecution]");
        commandExecutor.ExecuteNonQuery("DELETE FROM [Executions].[KnownExecutionError]");
        commandExecutor.ExecuteNonQuery("DELETE FROM [Executions].[ParallelMachineExecution]");
        commandExecutor.ExecuteNonQuery("DELETE FROM [Executions].[CurrentlyExecutingStepsExecution]");

        // Id is the clustered primary key. DataVersion is a timestamp (rowversion) column, which
        // SQL Server fills in on every insert and update, so inserts must not supply a value for
        // it. LastModified keeps its offset, with seven fractional-second digits.
        commandExecutor.ExecuteNonQuery(@"
                    CREATE TABLE [dbo].[ServerTaskProcessExecution] (
                    [Id] [nvarchar](50) NOT NULL CONSTRAINT [PK_ServerTaskProcessExecution_Id] PRIMARY KEY CLUSTERED,
                    [SpaceId] [nvarchar](50) NOT NULL,
                    [ServerTaskId] [nvarchar](50) NOT NULL,
                    [ProcessExecutionId] [nvarchar](50) NOT NULL,
                    [LastModified] [datetimeoffset](7) NOT NULL,
                    [DataVersion] [timestamp] NOT NULL
                )
            ");

        // A unique index on ServerTaskId means a task can map to at most one process execution. A
        // second insert with the same ServerTaskId fails with a duplicate key error.
        commandExecutor.ExecuteNonQuery(@"
                    CREATE unique index IX_ServerTaskProcessExecution_ServerTaskId on  [dbo].[ServerTaskProcessExecution] (ServerTaskId)
            ");
        
        // A unique index on ProcessExecutionId means a process execution can belong to at most one
        // task. Together with the index above, the mapping is one-to-one.
        commandExecutor.ExecuteNonQuery(@"
                    CREATE unique index IX_ServerTaskProcessExecution_ProcessExecutionId on  [dbo].[ServerTaskProcessExecution] (ProcessExecutionId)
            ");
    }
}
