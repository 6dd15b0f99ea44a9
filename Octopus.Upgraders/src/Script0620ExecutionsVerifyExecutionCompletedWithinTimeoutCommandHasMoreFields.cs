/*
 * Resets in-flight execution state in the database, in this order. It marks unfinished ServerTask
 * rows from the V2Resilient pipeline as Canceled with a completion time. It then empties three
 * endpoint queues, their delayed queues and the subscription routing table. Next it removes
 * matching messages from the core endpoint queues by header pattern and clears a long list of
 * Executions tables. Last, it truncates saga state. All work goes through one IDbCommandExecutor,
 * one statement per call, while the export set is left unchanged.
 */
using DbUp.Engine.Output;
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;

namespace Octopus.Upgraders.UpgradeScripts;

public class Script0620ExecutionsVerifyExecutionCompletedWithinTimeoutCommandHasMoreFields : UpgradeScript
{
    public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
    {
        // This method should do nothing.
    }

    /// <summary>
    /// The order is cancel, then queues, then execution rows, then saga. The Executions deletes
    /// keep a child-before-parent order because SQL Server rejects deleting a referenced row.
    /// </summary>
    public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
    {
        // Cancel all tasks started by the Executions 2.0 pipeline
        commandExecutor.ExecuteNonQuery(@"UPDATE s 
SET s.State = 'Canceled', CompletedTime = SYSDATETIMEOFFSET()
FROM dbo.ServerTask s
WHERE s.State IN ('Executing', 'Cancelling', 'Queued', 'New') AND s.ExecutionPipeline = 'V2Resilient'
");

        // The stem leaves off the closing bracket so that suffixes can go inside it. Appending "]"
        // gives [NSB].[ExecutionsEndpoint], and appending ".Delayed]" gives
        // [NSB].[ExecutionsEndpoint.Delayed].
        const string tableNameStem = "[NSB].[ExecutionsEndpoint";
        // With no WHERE clause, every row in the queue is removed, not just Executions 2.0
        // messages. The core endpoint deletes below filter by header instead.
        commandExecutor.ExecuteNonQuery($"DELETE FROM {tableNameStem}]");
        commandExecutor.ExecuteNonQuery($"DELETE FROM {tableNameStem}.Delayed]");
        // Replace swaps the only "Executions" in the stem, turning "[NSB].[ExecutionsEndpoint"
        // into "[NSB].[AtMostOnceExecutionsEndpoint". The statement then clears
        // [NSB].[AtMostOnceExecutionsEndpoint], and the next one clears its .Delayed table.
        commandExecutor.ExecuteNonQuery($"DELETE FROM {tableNameStem.Replace("Executions", "AtMostOnceExecutions")}]");
        commandExecutor.ExecuteNonQuery($"DELETE FROM {tableNameStem.Replace("Executions", "AtMostOnceExecutions")}.Delayed]");
        // The same substitution yields [NSB].[LowDbUsageExecutionsEndpoint] and its .Delayed
        // table.
        commandExecutor.ExecuteNonQuery($"DELETE FROM {tableNameStem.Replace("Executions", "LowDbUsageExecutions")}]");
        commandExecutor.ExecuteNonQuery($"DELETE FROM {tableNameStem.Replace("Executions", "LowDbUsageExecutions")}.Delayed]");
        // Subscription routing is emptied outright, with no filter.
        commandExecutor.ExecuteNonQuery("DELETE FROM [NSB].[SubscriptionRouting]");

        // Delete NSB messages that relate to processes
        commandExecutor.ExecuteNonQuery(@"
DELETE FROM [NSB].[CoreEndpoint]
where headers like '%Octopus.Server.ExecutionsV2.MessageContracts.ServiceBus%'
or headers like '%DeploymentCancelledServiceBusEvent%'
or headers like '%TransientErrorDetectedServiceBusEvent%'
or headers like '%DeprecationUsedServiceBusEvent%'
or headers like '%ExecutionMachineVariablesUpdatedServiceBusEvent%'
or headers like '%ProcessExecutionCompletedServiceBusEvent%'
or headers like '%ProcessExecutionCancelledServiceBusEvent%'
or headers like '%ExecutionPlanInitialisedServiceBusEvent%'
or headers like '%ProcessExecutionStartedOrResumedServiceBusEvent%'
or headers like '%LogCalamariTimedOperationSideEffect%'
or headers like '%LogCalamariDeploymentMetricSideEffect%'
or headers like '%AppendToTaskLogSideEffect%'
or headers like '%AppendSingleEventToTaskLogSideEffect%'
or headers like '%ServiceMessagesNotificationsFoundEvent%'
or headers like '%ProcessScriptOutputActionsSideEffect%'");
        // The delayed core queue gets the same header filter. Keep both LIKE lists identical, or
        // messages of a dropped type survive in one of the two tables.
        commandExecutor.ExecuteNonQuery(@"
DELETE FROM [NSB].[CoreEndpoint.Delayed]
where headers like '%Octopus.Server.ExecutionsV2.MessageContracts.ServiceBus%'
or headers like '%DeploymentCancelledServiceBusEvent%'
or headers like '%TransientErrorDetectedServiceBusEvent%'
or headers like '%DeprecationUsedServiceBusEvent%'
or headers like '%ExecutionMachineVariablesUpdatedServiceBusEvent%'
or headers like '%ProcessExecutionCompletedServiceBusEvent%'
or headers like '%ProcessExecutionCancelledServiceBusEvent%'
or headers like '%ExecutionPlanInitialisedServiceBusEvent%'
or headers like '%ProcessExecutionStartedOrResumedServiceBusEvent%'
or headers like '%LogCalamariTimedOperationSideEffect%'
or headers like '%LogCalamariDeploymentMetricSideEffect%'
or headers like '%AppendToTaskLogSideEffect%'
or headers like '%AppendSingleEventToTaskLogSideEffect%'
or headers like '%ServiceMessagesNotificationsFoundEvent%'
or headers like '%ProcessScriptOutputActionsSideEffect%'");
        
        // In SQL Server, TRUNCATE TABLE fails on any table referenced by a foreign key, even an
        // empty one. The tables truncated here must stay unreferenced. Referenced tables are
        // cleared with DELETE further down instead.
        commandExecutor.ExecuteNonQuery("TRUNCATE TABLE [Executions].[TransientErrorDetectionForActionResumptionExecution]");
        commandExecutor.ExecuteNonQuery("TRUNCATE TABLE [Executions].[TaskLogState]");
        commandExecutor.ExecuteNonQuery("TRUNCATE TABLE [Executions].[StepsExecutionParallelSlot]");
        commandExecutor.ExecuteNonQuery("TRUNCATE TABLE [Executions].[ServiceMessageProperty]");
        commandExecutor.ExecuteNonQuery("TRUNCATE TABLE [Executions].[MachineRetentionExecution]");
        commandExecutor.ExecuteNonQuery("TRUNCATE TABLE [Executions].[ExecutionsBaseInterruption]");
        commandExecutor.ExecuteNonQuery("TRUNCATE TABLE [Executions].[ActionExecution]");
        commandExecutor.ExecuteNonQuery("TRUNCATE TABLE [Executions].[AcquisitionTaskPlanExecution]");
        // These deletes run children before parents. Moving a parent above a table that references
        // it makes that DELETE fail with a foreign key violation.
        commandExecutor.ExecuteNonQuery("DELETE FROM [Executions].[TransientErrorDetectionForMachineRetentionExecution]");
        commandExecutor.ExecuteNonQuery("DELETE FROM [Executions].[TransientErrorDetectionForActionDispatcherExecution]");
        commandExecutor.ExecuteNonQuery("DELETE FROM [Executions].[ServiceMessage]");
        commandExecutor.ExecuteNonQuery("DELETE FROM [Executions].[ResumeCurrentStepsExecution]");
        commandExecutor.ExecuteNonQuery("DELETE FROM [Executions].[PlannedExecution_StepExecutionBase]");
        commandExecutor.ExecuteNonQuery("DELETE FROM [Executions].[MachineExecution]");
        commandExecutor.ExecuteNonQuery("DELETE FROM [Executions].[GuidanceForActionResumptionExecution]");
        commandExecutor.ExecuteNonQuery("DELETE FROM [Executions].[StepExecutionBase]");
        commandExecutor.ExecuteNonQuery("DELETE FROM [Executions].[ScriptExecution]");
        commandExecutor.ExecuteNonQuery("DELETE FROM [Executions].[GuidanceForMachineRetentionExecution]");
        commandExecutor.ExecuteNonQuery("DELETE FROM [Executions].[GuidanceForActionDispatcherExecution]");
        commandExecutor.ExecuteNonQuery("DELETE FROM [Executions].[ActionResumptionExecution]");
        commandExecutor.ExecuteNonQuery("DELETE FROM [Executions].[ScriptOutputFilterState]");
        commandExecutor.ExecuteNonQuery("DELETE FROM [Executions].[RetentionPolicyExecution]");
        commandExecutor.ExecuteNonQuery("DELETE FROM [Executions].[BaseDispatcherExecution]");
        commandExecutor.ExecuteNonQuery("DELETE FROM [Executions].[ServerActionHandlerExecution]");
        commandExecutor.ExecuteNonQuery("DELETE FROM [Executions].[GuidanceForNewActionDispatcherExecution]");
        commandExecutor.ExecuteNonQuery("DELETE FROM [Executions].[BaseWorkerReleasingExecution]");
        commandExecutor.ExecuteNonQuery("DELETE FROM [Executions].[BaseWorkerLeasingExecution]");
        commandExecutor.ExecuteNonQuery("DELETE FROM [Executions].[UpdateMachinesInDeploymentExecution]");
        commandExecutor.ExecuteNonQuery("DELETE FROM [Executions].[HealthCheckExecution]");
        commandExecutor.ExecuteNonQuery("DELETE FROM [Executions].[BaseWaitForInterruptionExecution]");
        // BaseInterruptionExecution is referenced by the four GuidanceFor* tables, per the
        // constraint names in Script0623AddGuidanceInterruptions. It can only be emptied after
        // those tables, which are deleted at 83, 86, 87 and 93.
        commandExecutor.ExecuteNonQuery("DELETE FROM [Executions].[BaseInterruptionExecution]");
        commandExecutor.ExecuteNonQuery("DELETE FROM [Executions].[BaseInterruptionCreationExecution]");
        commandExecutor.ExecuteNonQuery("DELETE FROM [Executions].[ActionRetryExecution]");
        commandExecutor.ExecuteNonQuery("DELETE FROM [Executions].[BaseDelayExecution]");
        commandExecutor.ExecuteNonQuery("DELETE FROM [Executions].[BaseActionTimeoutExecution]");
        commandExecutor.ExecuteNonQuery("DELETE FROM [Executions].[ActionExecutorExecution]");
        commandExecutor.ExecuteNonQuery("DELETE FROM [Executions].[BaseScriptOutputActionExecution]");
        commandExecutor.ExecuteNonQuery("DELETE FROM [Executions].[BaseCalamariCommandExecution]");
        commandExecutor.ExecuteNonQuery("DELETE FROM [Executions].[CalamariExecution]");
        commandExecutor.ExecuteNonQuery("DELETE FROM [Executions].[KnownExecutionError]");
        commandExecutor.ExecuteNonQuery("DELETE FROM [Executions].[CurrentlyExecutingStepsExecution]");
        // ProcessExecutions is cleared last, after the other execution tables.
        commandExecutor.ExecuteNonQuery("DELETE FROM [Executions].[ProcessExecutions]");

        // Delete saga state
        commandExecutor.ExecuteNonQuery("TRUNCATE TABLE [NSB].[ExecutionsEndpoint_ProcessExecutionSaga]");
    }
}
