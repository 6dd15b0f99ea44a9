/*
 * Brings the execution-state tables to a schema in which every row carries a ProcessExecutionId.
 * UpgradeSql first calls DeleteExistingExecutionsWithTruncate. That method cancels unfinished
 * V2Resilient server tasks, clears the matching message-queue rows and empties the Executions
 * tables, dropping six foreign keys for the truncates and re-creating them at the end. Only after
 * that does UpgradeSql add a non-null ProcessExecutionId column and an index on it to each of 34
 * Executions tables. The order is required because the new column has no default and can only be
 * added to empty tables.
 */
using DbUp.Engine.Output;
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;

// ReSharper disable once CheckNamespace
namespace Octopus.Upgraders.UpgradeScripts;

/// <summary>
/// Upgrade step whose work is all database-side: UpgradeSql carries the schema change and
/// UpgradeExportSet does nothing. The class holds no fields, so its methods share nothing except
/// the command executor they are handed.
/// </summary>
public class Script0601AddingProcessExecutionIdToAllExecutionTables : UpgradeScript
{
    /// <summary>
    /// Left empty, so exported data passes through this step unchanged and only the live database
    /// schema is altered.
    /// </summary>
    public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context) { }

    /// <summary>
    /// Sends every statement through the one executor, in sequence: cleanup, then 34 column
    /// additions, then 34 indexes. The log parameter is not used. An exception from any statement
    /// stops the sequence there, so later statements do not run.
    /// </summary>
    public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
    {
        // Add ProcessExecutionId column to all Executions tables
        // We need to make sure that we don't have runnning executions and data consistency, so we do this here.
        DeleteExistingExecutionsWithTruncate(commandExecutor);

        // SQL Server accepts ADD of a NOT NULL column without a DEFAULT only when the table has no
        // rows; a single leftover row makes it reject the statement, because that row would have
        // no value. Each of the 34 tables altered here is emptied by
        // DeleteExistingExecutionsWithTruncate, which is why that call must come first.
        // nvarchar(450) is 450 × 2 = 900 bytes, which keeps the column within SQL Server's index
        // key size limit for the indexes created below.
        commandExecutor.ExecuteNonQuery(
            """
            ALTER TABLE [Executions].[WriteEventArgs] ADD [ProcessExecutionId] nvarchar(450) NOT NULL;
            """);
        // The definition is identical in all 34 statements (same type, length and nullability), so
        // a value stored in one table always fits the column of every other.
        commandExecutor.ExecuteNonQuery(
            """
            ALTER TABLE [Executions].[TransientErrorDetectionForMachineRetentionExecution] ADD [ProcessExecutionId] nvarchar(450) NOT NULL;
            """);
        commandExecutor.ExecuteNonQuery(
            """
            ALTER TABLE [Executions].[TransientErrorDetectionForActionResumptionExecution] ADD [ProcessExecutionId] nvarchar(450) NOT NULL;
            """);
        commandExecutor.ExecuteNonQuery(
            """
            ALTER TABLE [Executions].[TransientErrorDetectionForActionDispatcherExecution] ADD [ProcessExecutionId] nvarchar(450) NOT NULL;
            """);
        commandExecutor.ExecuteNonQuery(
            """
            ALTER TABLE [Executions].[StepsExecutionParallelSlot] ADD [ProcessExecutionId] nvarchar(450) NOT NULL;
            """);
        commandExecutor.ExecuteNonQuery(
            """
            ALTER TABLE [Executions].[ServiceMessageProperty] ADD [ProcessExecutionId] nvarchar(450) NOT NULL;
            """);
        commandExecutor.ExecuteNonQuery(
            """
            ALTER TABLE [Executions].[ServiceMessage] ADD [ProcessExecutionId] nvarchar(450) NOT NULL;
            """);
        commandExecutor.ExecuteNonQuery(
            """
            ALTER TABLE [Executions].[ServerActionHandlerExecution] ADD [ProcessExecutionId] nvarchar(450) NOT NULL;
            """);
        // Table names with angle brackets, such as SensitiveValueMaskerState<WriteEventArgs>, are
        // valid identifiers only because they are bracket-quoted; without the square brackets the
        // statement would not parse.
        commandExecutor.ExecuteNonQuery(
            """
            ALTER TABLE [Executions].[SensitiveValueMaskerState<WriteEventArgs>] ADD [ProcessExecutionId] nvarchar(450) NOT NULL;
            """);
        commandExecutor.ExecuteNonQuery(
            """
            ALTER TABLE [Executions].[SensitiveDataMaskState<WriteEventArgs>] ADD [ProcessExecutionId] nvarchar(450) NOT NULL;
            """);
        commandExecutor.ExecuteNonQuery(
            """
            ALTER TABLE [Executions].[ScriptOutputFilterState] ADD [ProcessExecutionId] nvarchar(450) NOT NULL;
            """);
        commandExecutor.ExecuteNonQuery(
            """
            ALTER TABLE [Executions].[RetentionPolicyExecution] ADD [ProcessExecutionId] nvarchar(450) NOT NULL;
            """);
        // ProcessExecutions also receives a ProcessExecutionId column of its own, and it gets its
        // own index further down like the other tables.
        commandExecutor.ExecuteNonQuery(
            """
            ALTER TABLE [Executions].[ProcessExecutions] ADD [ProcessExecutionId] nvarchar(450) NOT NULL;
            """);
        commandExecutor.ExecuteNonQuery(
            """
            ALTER TABLE [Executions].[PlannedExecution<StepExecutionBase>] ADD [ProcessExecutionId] nvarchar(450) NOT NULL;
            """);
        commandExecutor.ExecuteNonQuery(
            """
            ALTER TABLE [Executions].[PlannedExecution<MachineExecution>] ADD [ProcessExecutionId] nvarchar(450) NOT NULL;
            """);
        commandExecutor.ExecuteNonQuery(
            """
            ALTER TABLE [Executions].[MachineRetentionExecution] ADD [ProcessExecutionId] nvarchar(450) NOT NULL;
            """);
        commandExecutor.ExecuteNonQuery(
            """
            ALTER TABLE [Executions].[MachineExecutionParallelSlot] ADD [ProcessExecutionId] nvarchar(450) NOT NULL;
            """);
        commandExecutor.ExecuteNonQuery(
            """
            ALTER TABLE [Executions].[MachineExecution] ADD [ProcessExecutionId] nvarchar(450) NOT NULL;
            """);
        commandExecutor.ExecuteNonQuery(
            """
            ALTER TABLE [Executions].[KnownExecutionError] ADD [ProcessExecutionId] nvarchar(450) NOT NULL;
            """);
        commandExecutor.ExecuteNonQuery(
            """
            ALTER TABLE [Executions].[GuidanceForNewActionDispatcherExecution] ADD [ProcessExecutionId] nvarchar(450) NOT NULL;
            """);
        commandExecutor.ExecuteNonQuery(
            """
            ALTER TABLE [Executions].[GuidanceForMachineRetentionExecution] ADD [ProcessExecutionId] nvarchar(450) NOT NULL;
            """);
        commandExecutor.ExecuteNonQuery(
            """
            ALTER TABLE [Executions].[GuidanceForActionResumptionExecution] ADD [ProcessExecutionId] nvarchar(450) NOT NULL;
            """);
        commandExecutor.ExecuteNonQuery(
            """
            ALTER TABLE [Executions].[GuidanceForActionDispatcherExecution] ADD [ProcessExecutionId] nvarchar(450) NOT NULL;
            """);
        // DeferredActionArgs<WriteEventArgs> is one of the tables whose foreign keys were dropped
        // and re-created during cleanup. Those keys are back in place before this ALTER runs, and
        // adding a column does not conflict with them.
        commandExecutor.ExecuteNonQuery(
            """
            ALTER TABLE [Executions].[DeferredActionArgs<WriteEventArgs>] ADD [ProcessExecutionId] nvarchar(450) NOT NULL;
            """);
        commandExecutor.ExecuteNonQuery(
            """
            ALTER TABLE [Executions].[BaseWaitForInterruptionExecution] ADD [ProcessExecutionId] nvarchar(450) NOT NULL;
            """);
        commandExecutor.ExecuteNonQuery(
            """
            ALTER TABLE [Executions].[BaseScriptOutputActionExecution] ADD [ProcessExecutionId] nvarchar(450) NOT NULL;
            """);
        commandExecutor.ExecuteNonQuery(
            """
            ALTER TABLE [Executions].[BaseInterruptionCreationExecution] ADD [ProcessExecutionId] nvarchar(450) NOT NULL;
            """);
        commandExecutor.ExecuteNonQuery(
            """
            ALTER TABLE [Executions].[BaseDelayExecution] ADD [ProcessExecutionId] nvarchar(450) NOT NULL;
            """);
        commandExecutor.ExecuteNonQuery(
            """
            ALTER TABLE [Executions].[BaseCalamariCommandExecution] ADD [ProcessExecutionId] nvarchar(450) NOT NULL;
            """);
        commandExecutor.ExecuteNonQuery(
            """
            ALTER TABLE [Executions].[BaseActionTimeoutExecution] ADD [ProcessExecutionId] nvarchar(450) NOT NULL;
            """);
        commandExecutor.ExecuteNonQuery(
            """
            ALTER TABLE [Executions].[ActionRetryExecution] ADD [ProcessExecutionId] nvarchar(450) NOT NULL;
            """);
        commandExecutor.ExecuteNonQuery(
            """
            ALTER TABLE [Executions].[ActionResumptionExecution] ADD [ProcessExecutionId] nvarchar(450) NOT NULL;
            """);
        commandExecutor.ExecuteNonQuery(
            """
            ALTER TABLE [Executions].[ActionExecutorExecution] ADD [ProcessExecutionId] nvarchar(450) NOT NULL;
            """);
        // Last of the 34 column additions. A table added to this list must also be emptied in
        // DeleteExistingExecutionsWithTruncate, or its ALTER fails on any leftover row.
        commandExecutor.ExecuteNonQuery(
            """
            ALTER TABLE [Executions].[ActionExecution] ADD [ProcessExecutionId] nvarchar(450) NOT NULL;
            """);

        // Create indexes on ProcessExecutionId for locality
        commandExecutor.ExecuteNonQuery(
            """
            CREATE INDEX [IX_WriteEventArgs_ProcessExecutionId] ON [Executions].[WriteEventArgs] ([ProcessExecutionId]);
            """);
        // CREATE INDEX without CLUSTERED builds a nonclustered index. The tables were just
        // emptied, so each build has no rows to sort. Each index name follows
        // IX_<table>_ProcessExecutionId, and SQL Server requires it to be unique within its table.
        commandExecutor.ExecuteNonQuery(
            """
            CREATE INDEX [IX_TransientErrorDetectionForMachineRetentionExecution_ProcessExecutionId] ON [Executions].[TransientErrorDetectionForMachineRetentionExecution] ([ProcessExecutionId]);
            """);
        commandExecutor.ExecuteNonQuery(
            """
            CREATE INDEX [IX_TransientErrorDetectionForActionResumptionExecution_ProcessExecutionId] ON [Executions].[TransientErrorDetectionForActionResumptionExecution] ([ProcessExecutionId]);
            """);
        commandExecutor.ExecuteNonQuery(
            """
            CREATE INDEX [IX_TransientErrorDetectionForActionDispatcherExecution_ProcessExecutionId] ON [Executions].[TransientErrorDetectionForActionDispatcherExecution] ([ProcessExecutionId]);
            """);
        commandExecutor.ExecuteNonQuery(
            """
            CREATE INDEX [IX_StepsExecutionParallelSlot_ProcessExecutionId] ON [Executions].[StepsExecutionParallelSlot] ([ProcessExecutionId]);
            """);
        commandExecutor.ExecuteNonQuery(
            """
            CREATE INDEX [IX_ServiceMessageProperty_ProcessExecutionId] ON [Executions].[ServiceMessageProperty] ([ProcessExecutionId]);
            """);
        commandExecutor.ExecuteNonQuery(
            """
            CREATE INDEX [IX_ServiceMessage_ProcessExecutionId] ON [Executions].[ServiceMessage] ([ProcessExecutionId]);
            """);
        commandExecutor.ExecuteNonQuery(
            """
            CREATE INDEX [IX_ServerActionHandlerExecution_ProcessExecutionId] ON [Executions].[ServerActionHandlerExecution] ([ProcessExecutionId]);
            """);
        // Index names follow the same bracket-quoting rule as table names, so the angle brackets
        // in IX_SensitiveValueMaskerState<WriteEventArgs>_ProcessExecutionId are simply part of
        // the identifier.
        commandExecutor.ExecuteNonQuery(
            """
            CREATE INDEX [IX_SensitiveValueMaskerState<WriteEventArgs>_ProcessExecutionId] ON [Executions].[SensitiveValueMaskerState<WriteEventArgs>] ([ProcessExecutionId]);
            """);
        commandExecutor.ExecuteNonQuery(
            """
            CREATE INDEX [IX_SensitiveDataMaskState<WriteEventArgs>_ProcessExecutionId] ON [Executions].[SensitiveDataMaskState<WriteEventArgs>] ([ProcessExecutionId]);
            """);
        commandExecutor.ExecuteNonQuery(
            """
            CREATE INDEX [IX_ScriptOutputFilterState_ProcessExecutionId] ON [Executions].[ScriptOutputFilterState] ([ProcessExecutionId]);
            """);
        commandExecutor.ExecuteNonQuery(
            """
            CREATE INDEX [IX_RetentionPolicyExecution_ProcessExecutionId] ON [Executions].[RetentionPolicyExecution] ([ProcessExecutionId]);
            """);
        commandExecutor.ExecuteNonQuery(
            """
            CREATE INDEX [IX_ProcessExecutions_ProcessExecutionId] ON [Executions].[ProcessExecutions] ([ProcessExecutionId]);
            """);
        commandExecutor.ExecuteNonQuery(
            """
            CREATE INDEX [IX_PlannedExecution<StepExecutionBase>_ProcessExecutionId] ON [Executions].[PlannedExecution<StepExecutionBase>] ([ProcessExecutionId]);
            """);
        commandExecutor.ExecuteNonQuery(
            """
            CREATE INDEX [IX_PlannedExecution<MachineExecution>_ProcessExecutionId] ON [Executions].[PlannedExecution<MachineExecution>] ([ProcessExecutionId]);
            """);
        commandExecutor.ExecuteNonQuery(
            """
            CREATE INDEX [IX_MachineRetentionExecution_ProcessExecutionId] ON [Executions].[MachineRetentionExecution] ([ProcessExecutionId]);
            """);
        commandExecutor.ExecuteNonQuery(
            """
            CREATE INDEX [IX_MachineExecutionParallelSlot_ProcessExecutionId] ON [Executions].[MachineExecutionParallelSlot] ([ProcessExecutionId]);
            """);
        commandExecutor.ExecuteNonQuery(
            """
            CREATE INDEX [IX_MachineExecution_ProcessExecutionId] ON [Executions].[MachineExecution] ([ProcessExecutionId]);
            """);
        commandExecutor.ExecuteNonQuery(
            """
            CREATE INDEX [IX_KnownExecutionError_ProcessExecutionId] ON [Executions].[KnownExecutionError] ([ProcessExecutionId]);
            """);
        commandExecutor.ExecuteNonQuery(
            """
            CREATE INDEX [IX_GuidanceForNewActionDispatcherExecution_ProcessExecutionId] ON [Executions].[GuidanceForNewActionDispatcherExecution] ([ProcessExecutionId]);
            """);
        commandExecutor.ExecuteNonQuery(
            """
            CREATE INDEX [IX_GuidanceForMachineRetentionExecution_ProcessExecutionId] ON [Executions].[GuidanceForMachineRetentionExecution] ([ProcessExecutionId]);
            """);
        commandExecutor.ExecuteNonQuery(
            """
            CREATE INDEX [IX_GuidanceForActionResumptionExecution_ProcessExecutionId] ON [Executions].[GuidanceForActionResumptionExecution] ([ProcessExecutionId]);
            """);
        commandExecutor.ExecuteNonQuery(
            """
            CREATE INDEX [IX_GuidanceForActionDispatcherExecution_ProcessExecutionId] ON [Executions].[GuidanceForActionDispatcherExecution] ([ProcessExecutionId]);
            """);
        commandExecutor.ExecuteNonQuery(
            """
            CREATE INDEX [IX_DeferredActionArgs<WriteEventArgs>_ProcessExecutionId] ON [Executions].[DeferredActionArgs<WriteEventArgs>] ([ProcessExecutionId]);
            """);
        commandExecutor.ExecuteNonQuery(
            """
            CREATE INDEX [IX_BaseWaitForInterruptionExecution_ProcessExecutionId] ON [Executions].[BaseWaitForInterruptionExecution] ([ProcessExecutionId]);
            """);
        commandExecutor.ExecuteNonQuery(
            """
            CREATE INDEX [IX_BaseScriptOutputActionExecution_ProcessExecutionId] ON [Executions].[BaseScriptOutputActionExecution] ([ProcessExecutionId]);
            """);
        commandExecutor.ExecuteNonQuery(
            """
            CREATE INDEX [IX_BaseInterruptionCreationExecution_ProcessExecutionId] ON [Executions].[BaseInterruptionCreationExecution] ([ProcessExecutionId]);
            """);
        commandExecutor.ExecuteNonQuery(
            """
            CREATE INDEX [IX_BaseDelayExecution_ProcessExecutionId] ON [Executions].[BaseDelayExecution] ([ProcessExecutionId]);
            """);
        commandExecutor.ExecuteNonQuery(
            """
            CREATE INDEX [IX_BaseCalamariCommandExecution_ProcessExecutionId] ON [Executions].[BaseCalamariCommandExecution] ([ProcessExecutionId]);
            """);
        commandExecutor.ExecuteNonQuery(
            """
            CREATE INDEX [IX_BaseActionTimeoutExecution_ProcessExecutionId] ON [Executions].[BaseActionTimeoutExecution] ([ProcessExecutionId]);
            """);
        commandExecutor.ExecuteNonQuery(
            """
            CREATE INDEX [IX_ActionRetryExecution_ProcessExecutionId] ON [Executions].[ActionRetryExecution] ([ProcessExecutionId]);
            """);
        commandExecutor.ExecuteNonQuery(
            """
            CREATE INDEX [IX_ActionResumptionExecution_ProcessExecutionId] ON [Executions].[ActionResumptionExecution] ([ProcessExecutionId]);
            """);
        commandExecutor.ExecuteNonQuery(
            """
            CREATE INDEX [IX_ActionExecutorExecution_ProcessExecutionId] ON [Executions].[ActionExecutorExecution] ([ProcessExecutionId]);
            """);
        // Last index. Column additions and indexes match one for one, 34 of each, over the same
        // tables.
        commandExecutor.ExecuteNonQuery(
            """
            CREATE INDEX [IX_ActionExecution_ProcessExecutionId] ON [Executions].[ActionExecution] ([ProcessExecutionId]);
            """);
    }

    /// <summary>
    /// Clears the same server tasks, queue rows and Executions tables as
    /// DeleteExistingExecutionsWithTruncate, but uses DELETE for every table. DELETE is allowed on
    /// a table that other tables reference, so no foreign keys are dropped here. Instead the
    /// statements are ordered so that referencing rows go before the rows they point at.
    /// </summary>
    void DeleteExistingExecutions(IDbCommandExecutor commandExecutor)
    {
        // Moves every V2Resilient server task in New, Queued, Executing or Cancelling state to
        // Canceled before its execution rows are removed, so no such task is left active with
        // nothing behind it. Finished tasks and tasks of any other pipeline are left as they are.
        commandExecutor.ExecuteNonQuery(
            """
            UPDATE s 
            SET s.State = 'Canceled'
            FROM dbo.ServerTask s
            WHERE s.State IN ('Executing', 'Cancelling', 'Queued', 'New') AND s.ExecutionPipeline = 'V2Resilient'
            
            """);

        //NSB tables
        commandExecutor.ExecuteNonQuery("DELETE FROM [NSB].[ExecutionsEndpoint]");
        // Each executions endpoint table has a .Delayed companion, and both are cleared. This
        // means neither immediate nor deferred messages for these endpoints remain.
        commandExecutor.ExecuteNonQuery("DELETE FROM [NSB].[ExecutionsEndpoint.Delayed]");
        commandExecutor.ExecuteNonQuery("DELETE FROM [NSB].[AtMostOnceExecutionsEndpoint]");
        commandExecutor.ExecuteNonQuery("DELETE FROM [NSB].[AtMostOnceExecutionsEndpoint.Delayed]");
        commandExecutor.ExecuteNonQuery("DELETE FROM [NSB].[LowDbUsageExecutionsEndpoint]");
        commandExecutor.ExecuteNonQuery("DELETE FROM [NSB].[LowDbUsageExecutionsEndpoint.Delayed]");
        // SubscriptionRouting is emptied with no filter, so every row in it is removed.
        commandExecutor.ExecuteNonQuery("DELETE FROM [NSB].[SubscriptionRouting]");
        // CoreEndpoint is not emptied wholesale: a row is removed only if its headers contain one
        // of the 15 listed fragments. For example, a message whose headers name
        // AppendToTaskLogSideEffect matches '%AppendToTaskLogSideEffect%' and is deleted, while a
        // message naming none of them stays queued. Every pattern starts and ends with %, so a
        // fragment may appear anywhere in the headers text.
        commandExecutor.ExecuteNonQuery(
            """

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
            or headers like '%ProcessScriptOutputActionsSideEffect%'

            """);
        // Same 15 filters, applied to the delayed companion of CoreEndpoint. If the two lists
        // differ, matching rows survive in one table but not in the other.
        commandExecutor.ExecuteNonQuery("""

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
                                        or headers like '%ProcessScriptOutputActionsSideEffect%'

                                        """);

        commandExecutor.ExecuteNonQuery("DELETE FROM [NSB].[ExecutionsEndpoint_ProcessExecutionSaga]");

        //Non-NSB tables
        commandExecutor.ExecuteNonQuery("DELETE FROM [Executions].[TaskLogState]");
        // The order follows the foreign keys shown at the end of
        // DeleteExistingExecutionsWithTruncate. TaskLogState precedes
        // SensitiveValueMaskerState<WriteEventArgs>, which precedes
        // SensitiveDataMaskState<WriteEventArgs>. ScriptExecution precedes
        // ScriptOutputFilterState. Those keys have no ON DELETE CASCADE, so deleting a referenced
        // table first fails while referencing rows remain.
        commandExecutor.ExecuteNonQuery("DELETE FROM [Executions].[StepsExecutionParallelSlot]");
        commandExecutor.ExecuteNonQuery("DELETE FROM [Executions].[ServiceMessageProperty]");
        commandExecutor.ExecuteNonQuery("DELETE FROM [Executions].[MachineRetentionExecution]");
        commandExecutor.ExecuteNonQuery("DELETE FROM [Executions].[MachineExecutionParallelSlot]");
        commandExecutor.ExecuteNonQuery("DELETE FROM [Executions].[ExecutionsBaseInterruption]");
        commandExecutor.ExecuteNonQuery("DELETE FROM [Executions].[DeferredActionArgs<WriteEventArgs>]");
        commandExecutor.ExecuteNonQuery("DELETE FROM [Executions].[ActionResumptionExecution]");
        commandExecutor.ExecuteNonQuery("DELETE FROM [Executions].[ActionExecution]");
        commandExecutor.ExecuteNonQuery("DELETE FROM [Executions].[AcquisitionTaskPlanExecution]");
        // WriteEventArgs comes after DeferredActionArgs<WriteEventArgs>, whose key to it cascades
        // on delete. For that key the order is therefore not required, though it keeps the
        // child-first pattern.
        commandExecutor.ExecuteNonQuery("DELETE FROM [Executions].[WriteEventArgs]");
        commandExecutor.ExecuteNonQuery("DELETE FROM [Executions].[TransientErrorDetectionForMachineRetentionExecution]");
        commandExecutor.ExecuteNonQuery("DELETE FROM [Executions].[TransientErrorDetectionForActionDispatcherExecution]");
        commandExecutor.ExecuteNonQuery("DELETE FROM [Executions].[ServiceMessage]");
        commandExecutor.ExecuteNonQuery("DELETE FROM [Executions].[SensitiveValueMaskerState<WriteEventArgs>]");
        commandExecutor.ExecuteNonQuery("DELETE FROM [Executions].[PlannedExecution<StepExecutionBase>]");
        commandExecutor.ExecuteNonQuery("DELETE FROM [Executions].[PlannedExecution<MachineExecution>]");
        commandExecutor.ExecuteNonQuery("DELETE FROM [Executions].[GuidanceForActionResumptionExecution]");
        commandExecutor.ExecuteNonQuery("DELETE FROM [Executions].[TransientErrorDetectionForActionResumptionExecution]");
        commandExecutor.ExecuteNonQuery("DELETE FROM [Executions].[SensitiveDataMaskState<WriteEventArgs>]");
        commandExecutor.ExecuteNonQuery("DELETE FROM [Executions].[ScriptExecution]");
        commandExecutor.ExecuteNonQuery("DELETE FROM [Executions].[MachineExecution]");
        commandExecutor.ExecuteNonQuery("DELETE FROM [Executions].[GuidanceForMachineRetentionExecution]");
        commandExecutor.ExecuteNonQuery("DELETE FROM [Executions].[GuidanceForActionDispatcherExecution]");
        // ScriptOutputFilterState must stay after ScriptExecution, emptied above; the key between
        // them has no cascade, so swapping the two would fail while ScriptExecution still has
        // rows.
        commandExecutor.ExecuteNonQuery("DELETE FROM [Executions].[ScriptOutputFilterState]");
        commandExecutor.ExecuteNonQuery("DELETE FROM [Executions].[RetentionPolicyExecution]");
        commandExecutor.ExecuteNonQuery("DELETE FROM [Executions].[ResumeCurrentStepsExecution]");
        commandExecutor.ExecuteNonQuery("DELETE FROM [Executions].[BaseDispatcherExecution]");
        commandExecutor.ExecuteNonQuery("DELETE FROM [Executions].[ServerActionHandlerExecution]");
        commandExecutor.ExecuteNonQuery("DELETE FROM [Executions].[GuidanceForNewActionDispatcherExecution]");
        commandExecutor.ExecuteNonQuery("DELETE FROM [Executions].[BaseWorkerReleasingExecution]");
        commandExecutor.ExecuteNonQuery("DELETE FROM [Executions].[BaseWorkerLeasingExecution]");
        commandExecutor.ExecuteNonQuery("DELETE FROM [Executions].[UpdateMachinesInDeploymentExecution]");
        commandExecutor.ExecuteNonQuery("DELETE FROM [Executions].[HealthCheckExecution]");
        commandExecutor.ExecuteNonQuery("DELETE FROM [Executions].[BaseWaitForInterruptionExecution]");
        commandExecutor.ExecuteNonQuery("DELETE FROM [Executions].[BaseInterruptionExecution]");
        commandExecutor.ExecuteNonQuery("DELETE FROM [Executions].[BaseInterruptionCreationExecution]");
        commandExecutor.ExecuteNonQuery("DELETE FROM [Executions].[ActionRetryExecution]");
        commandExecutor.ExecuteNonQuery("DELETE FROM [Executions].[BaseDelayExecution]");
        commandExecutor.ExecuteNonQuery("DELETE FROM [Executions].[BaseActionTimeoutExecution]");
        commandExecutor.ExecuteNonQuery("DELETE FROM [Executions].[ActionExecutorExecution]");
        commandExecutor.ExecuteNonQuery("DELETE FROM [Executions].[BaseScriptOutputActionExecution]");
        commandExecutor.ExecuteNonQuery("DELETE FROM [Executions].[BaseCalamariCommandExecution]");
        commandExecutor.ExecuteNonQuery("DELETE FROM [Executions].[StepExecutionBase]");
        commandExecutor.ExecuteNonQuery("DELETE FROM [Executions].[CalamariExecution]");
        commandExecutor.ExecuteNonQuery("DELETE FROM [Executions].[KnownExecutionError]");
        commandExecutor.ExecuteNonQuery("DELETE FROM [Executions].[ParallelMachineExecution]");
        commandExecutor.ExecuteNonQuery("DELETE FROM [Executions].[ProcessExecutions]");
        commandExecutor.ExecuteNonQuery("DELETE FROM [Executions].[CurrentlyExecutingStepsExecution]");
    }

    /// <summary>
    /// Reaches the same empty state as DeleteExistingExecutions, but with a mix of TRUNCATE TABLE
    /// and DELETE. SQL Server refuses TRUNCATE on any table referenced by a foreign key, even when
    /// the referencing table is empty. So six keys are dropped before the referenced tables are
    /// truncated and re-created once everything is empty. Tables emptied with DELETE keep their
    /// constraints throughout.
    /// </summary>
    void DeleteExistingExecutionsWithTruncate(IDbCommandExecutor commandExecutor)
    {
        // Cancellation runs before any table is touched, with the same filter on state and
        // pipeline as in DeleteExistingExecutions.
        commandExecutor.ExecuteNonQuery(
            """
            UPDATE s 
            SET s.State = 'Canceled'
            FROM dbo.ServerTask s
            WHERE s.State IN ('Executing', 'Cancelling', 'Queued', 'New') AND s.ExecutionPipeline = 'V2Resilient'
            
            """);

        //NSB tables
        commandExecutor.ExecuteNonQuery("TRUNCATE TABLE [NSB].[ExecutionsEndpoint]");
        // TRUNCATE also resets a table's identity seed, if it has one, which DELETE does not.
        // These queue tables are emptied without a filter, so every message in them is removed.
        commandExecutor.ExecuteNonQuery("TRUNCATE TABLE [NSB].[ExecutionsEndpoint.Delayed]");
        commandExecutor.ExecuteNonQuery("TRUNCATE TABLE [NSB].[AtMostOnceExecutionsEndpoint]");
        commandExecutor.ExecuteNonQuery("TRUNCATE TABLE [NSB].[AtMostOnceExecutionsEndpoint.Delayed]");
        commandExecutor.ExecuteNonQuery("TRUNCATE TABLE [NSB].[LowDbUsageExecutionsEndpoint]");
        commandExecutor.ExecuteNonQuery("TRUNCATE TABLE [NSB].[LowDbUsageExecutionsEndpoint.Delayed]");
        commandExecutor.ExecuteNonQuery("TRUNCATE TABLE [NSB].[SubscriptionRouting]");
        // CoreEndpoint keeps DELETE because rows must be filtered: TRUNCATE TABLE takes no WHERE
        // clause, and messages not matching the fragments must stay.
        commandExecutor.ExecuteNonQuery(
            """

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
            or headers like '%ProcessScriptOutputActionsSideEffect%'

            """);
        commandExecutor.ExecuteNonQuery("""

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
                                        or headers like '%ProcessScriptOutputActionsSideEffect%'

                                        """);

        // The saga table is truncated like the endpoint tables, with no filter.
        commandExecutor.ExecuteNonQuery("TRUNCATE TABLE [NSB].[ExecutionsEndpoint_ProcessExecutionSaga]");

        //Non-NSB tables
        commandExecutor.ExecuteNonQuery("TRUNCATE TABLE [Executions].[TaskLogState]");
        // These truncates run before any key is dropped, so each works only for a table that no
        // foreign key references. Truncating a table that itself holds a foreign key, such as
        // TaskLogState or DeferredActionArgs<WriteEventArgs>, is allowed.
        commandExecutor.ExecuteNonQuery("TRUNCATE TABLE [Executions].[StepsExecutionParallelSlot]");
        commandExecutor.ExecuteNonQuery("TRUNCATE TABLE [Executions].[ServiceMessageProperty]");
        commandExecutor.ExecuteNonQuery("TRUNCATE TABLE [Executions].[MachineRetentionExecution]");
        commandExecutor.ExecuteNonQuery("TRUNCATE TABLE [Executions].[MachineExecutionParallelSlot]");
        commandExecutor.ExecuteNonQuery("TRUNCATE TABLE [Executions].[ExecutionsBaseInterruption]");
        commandExecutor.ExecuteNonQuery("TRUNCATE TABLE [Executions].[DeferredActionArgs<WriteEventArgs>]");
        commandExecutor.ExecuteNonQuery("TRUNCATE TABLE [Executions].[ActionExecution]");
        commandExecutor.ExecuteNonQuery("TRUNCATE TABLE [Executions].[AcquisitionTaskPlanExecution]");

        // These 6 references to WriteEventArgs.Id are not a `row level constraint` that can't be deleted by the `TRUNCATE TABLE` despite what the error says.
        // It's actually a set of FKs from other tables that aren't cleaned up in this flow - when using delete these 6 FKs get removed in the same query.
        // When using TRUNCATE we need to remove them here so the WriteEventArgs will truncate.
        commandExecutor.ExecuteNonQuery("""
                                        ALTER TABLE [Executions].[ServiceMessageProperty] DROP CONSTRAINT [FK_ServiceMessageProperty_ServiceMessage_ServiceMessageId]
                                        ALTER TABLE [Executions].[SensitiveValueMaskerState<WriteEventArgs>] DROP CONSTRAINT [FK_SensitiveValueMaskerState<WriteEventArgs>_SensitiveDataMaskState<WriteEventArgs>_SensitiveDataMaskStateId]
                                        ALTER TABLE [Executions].[DeferredActionArgs<WriteEventArgs>] DROP CONSTRAINT [FK_DeferredActionArgs<WriteEventArgs>_SensitiveDataMaskState<WriteEventArgs>_SensitiveDataMaskState<WriteEventArgs>Id]
                                        ALTER TABLE [Executions].[TaskLogState] DROP CONSTRAINT [FK_TaskLogState_SensitiveValueMaskerState<WriteEventArgs>_SensitiveValueMaskerStateId]
                                        ALTER TABLE [Executions].[ScriptExecution] DROP CONSTRAINT [FK_ScriptExecution_ScriptOutputFilterState_ScriptOutputFilterStateId]
                                        ALTER TABLE [Executions].[DeferredActionArgs<WriteEventArgs>] DROP CONSTRAINT [FK_DeferredActionArgs<WriteEventArgs>_WriteEventArgs_ActionArgsId]
                                        """);

        // DELETE rather than TRUNCATE: any key that still points at this table stays in force and
        // is checked row by row.
        commandExecutor.ExecuteNonQuery("DELETE FROM [Executions].[ActionResumptionExecution]");

        // WriteEventArgs can be truncated now only because
        // FK_DeferredActionArgs<WriteEventArgs>_WriteEventArgs_ActionArgsId, the dropped key that
        // references it, is gone. With that key present the statement would be refused, even
        // though DeferredActionArgs<WriteEventArgs> is already empty.
        commandExecutor.ExecuteNonQuery("TRUNCATE TABLE [Executions].[WriteEventArgs]");
        // From here TRUNCATE is used for exactly the five tables targeted by the dropped keys:
        // WriteEventArgs, ServiceMessage, SensitiveValueMaskerState<WriteEventArgs>,
        // SensitiveDataMaskState<WriteEventArgs> and ScriptOutputFilterState. Every other table
        // uses DELETE.
        commandExecutor.ExecuteNonQuery("DELETE FROM [Executions].[TransientErrorDetectionForMachineRetentionExecution]");
        commandExecutor.ExecuteNonQuery("DELETE FROM [Executions].[TransientErrorDetectionForActionDispatcherExecution]");
        commandExecutor.ExecuteNonQuery("TRUNCATE TABLE [Executions].[ServiceMessage]");
        // SensitiveValueMaskerState<WriteEventArgs> is referenced by TaskLogState and itself
        // refers to SensitiveDataMaskState<WriteEventArgs>. Both keys were dropped, so it can be
        // truncated, and it does not block the later truncate of
        // SensitiveDataMaskState<WriteEventArgs>.
        commandExecutor.ExecuteNonQuery("TRUNCATE TABLE [Executions].[SensitiveValueMaskerState<WriteEventArgs>]");
        commandExecutor.ExecuteNonQuery("DELETE FROM [Executions].[PlannedExecution<StepExecutionBase>]");
        commandExecutor.ExecuteNonQuery("DELETE FROM [Executions].[PlannedExecution<MachineExecution>]");
        commandExecutor.ExecuteNonQuery("DELETE FROM [Executions].[GuidanceForActionResumptionExecution]");
        commandExecutor.ExecuteNonQuery("DELETE FROM [Executions].[TransientErrorDetectionForActionResumptionExecution]");
        // SensitiveDataMaskState<WriteEventArgs> had two incoming keys, one from
        // SensitiveValueMaskerState<WriteEventArgs> and one from
        // DeferredActionArgs<WriteEventArgs>. Both were dropped, which is what allows TRUNCATE
        // here.
        commandExecutor.ExecuteNonQuery("TRUNCATE TABLE [Executions].[SensitiveDataMaskState<WriteEventArgs>]");
        commandExecutor.ExecuteNonQuery("DELETE FROM [Executions].[ScriptExecution]");
        commandExecutor.ExecuteNonQuery("DELETE FROM [Executions].[MachineExecution]");
        commandExecutor.ExecuteNonQuery("DELETE FROM [Executions].[GuidanceForMachineRetentionExecution]");
        commandExecutor.ExecuteNonQuery("DELETE FROM [Executions].[GuidanceForActionDispatcherExecution]");
        // This truncate depends on the ScriptExecution key having been dropped, not on
        // ScriptExecution being emptied just above; with the key still present it would be refused
        // either way.
        commandExecutor.ExecuteNonQuery("TRUNCATE TABLE [Executions].[ScriptOutputFilterState]");
        commandExecutor.ExecuteNonQuery("DELETE FROM [Executions].[RetentionPolicyExecution]");
        commandExecutor.ExecuteNonQuery("DELETE FROM [Executions].[ResumeCurrentStepsExecution]");
        commandExecutor.ExecuteNonQuery("DELETE FROM [Executions].[BaseDispatcherExecution]");
        commandExecutor.ExecuteNonQuery("DELETE FROM [Executions].[ServerActionHandlerExecution]");
        commandExecutor.ExecuteNonQuery("DELETE FROM [Executions].[GuidanceForNewActionDispatcherExecution]");
        commandExecutor.ExecuteNonQuery("DELETE FROM [Executions].[BaseWorkerReleasingExecution]");
        commandExecutor.ExecuteNonQuery("DELETE FROM [Executions].[BaseWorkerLeasingExecution]");
        commandExecutor.ExecuteNonQuery("DELETE FROM [Executions].[UpdateMachinesInDeploymentExecution]");
        commandExecutor.ExecuteNonQuery("DELETE FROM [Executions].[HealthCheckExecution]");
        commandExecutor.ExecuteNonQuery("DELETE FROM [Executions].[BaseWaitForInterruptionExecution]");
        commandExecutor.ExecuteNonQuery("DELETE FROM [Executions].[BaseInterruptionExecution]");
        commandExecutor.ExecuteNonQuery("DELETE FROM [Executions].[BaseInterruptionCreationExecution]");
        commandExecutor.ExecuteNonQuery("DELETE FROM [Executions].[ActionRetryExecution]");
        commandExecutor.ExecuteNonQuery("DELETE FROM [Executions].[BaseDelayExecution]");
        commandExecutor.ExecuteNonQuery("DELETE FROM [Executions].[BaseActionTimeoutExecution]");
        commandExecutor.ExecuteNonQuery("DELETE FROM [Executions].[ActionExecutorExecution]");
        commandExecutor.ExecuteNonQuery("DELETE FROM [Executions].[BaseScriptOutputActionExecution]");
        commandExecutor.ExecuteNonQuery("DELETE FROM [Executions].[BaseCalamariCommandExecution]");
        commandExecutor.ExecuteNonQuery("DELETE FROM [Executions].[StepExecutionBase]");
        commandExecutor.ExecuteNonQuery("DELETE FROM [Executions].[CalamariExecution]");
        commandExecutor.ExecuteNonQuery("DELETE FROM [Executions].[KnownExecutionError]");
        commandExecutor.ExecuteNonQuery("DELETE FROM [Executions].[ParallelMachineExecution]");
        commandExecutor.ExecuteNonQuery("DELETE FROM [Executions].[ProcessExecutions]");
        // Last delete before the six keys are re-created. ADD CONSTRAINT FOREIGN KEY checks
        // existing rows by default, and both sides of every key are now empty, so the check
        // passes. Three keys return with ON DELETE CASCADE: both from
        // DeferredActionArgs<WriteEventArgs> and the one from ServiceMessageProperty. The other
        // three return without it.
        commandExecutor.ExecuteNonQuery("DELETE FROM [Executions].[CurrentlyExecutingStepsExecution]");

        // Put these FKs back to what they were before
        commandExecutor.ExecuteNonQuery("""
                                        ALTER TABLE [Executions].[DeferredActionArgs<WriteEventArgs>] ADD CONSTRAINT [FK_DeferredActionArgs<WriteEventArgs>_WriteEventArgs_ActionArgsId] FOREIGN KEY ([ActionArgsId]) REFERENCES [Executions].[WriteEventArgs] ([Id]) ON DELETE CASCADE;
                                        ALTER TABLE [Executions].[ScriptExecution] ADD CONSTRAINT [FK_ScriptExecution_ScriptOutputFilterState_ScriptOutputFilterStateId] FOREIGN KEY ([ScriptOutputFilterStateId]) REFERENCES [Executions].[ScriptOutputFilterState] ([Id])
                                        ALTER TABLE [Executions].[TaskLogState] ADD CONSTRAINT [FK_TaskLogState_SensitiveValueMaskerState<WriteEventArgs>_SensitiveValueMaskerStateId] FOREIGN KEY([SensitiveValueMaskerStateId]) REFERENCES [Executions].[SensitiveValueMaskerState<WriteEventArgs>] ([Id])
                                        ALTER TABLE [Executions].[DeferredActionArgs<WriteEventArgs>] ADD CONSTRAINT [FK_DeferredActionArgs<WriteEventArgs>_SensitiveDataMaskState<WriteEventArgs>_SensitiveDataMaskState<WriteEventArgs>Id] FOREIGN KEY ([SensitiveDataMaskState<WriteEventArgs>Id]) REFERENCES [Executions].[SensitiveDataMaskState<WriteEventArgs>] ([Id]) ON DELETE CASCADE;
                                        ALTER TABLE [Executions].[SensitiveValueMaskerState<WriteEventArgs>] ADD CONSTRAINT [FK_SensitiveValueMaskerState<WriteEventArgs>_SensitiveDataMaskState<WriteEventArgs>_SensitiveDataMaskStateId] FOREIGN KEY ([SensitiveDataMaskStateId]) REFERENCES [Executions].[SensitiveDataMaskState<WriteEventArgs>] ([Id]);
                                        ALTER TABLE [Executions].[ServiceMessageProperty] ADD CONSTRAINT [FK_ServiceMessageProperty_ServiceMessage_ServiceMessageId] FOREIGN KEY ([ServiceMessageId]) REFERENCES [Executions].[ServiceMessage] ([Id]) ON DELETE CASCADE
                                        """);
    }
}
