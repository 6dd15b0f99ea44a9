/*
 * Reshapes the Executions schema so parallel retention state is held differently, after first
 * wiping all execution state. It cancels unfinished resilient-pipeline tasks and empties the NSB
 * tables and every listed Executions table. Next it drops foreign keys, tables, indexes and
 * columns, in the order SQL Server needs for each drop to succeed. Last, it adds an OctoParallel
 * column and a nullable link from machine retention rows to step executions.
 */
using DbUp.Engine.Output;
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;

namespace Octopus.Upgraders.UpgradeScripts;

public class Script0560SimplifyingOctoParallelInExecutions : UpgradeScript
{
    /// <summary>
    /// Export sets need no change for this upgrade, so the override does nothing.
    /// </summary>
    public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
    {
    }

    /// <summary>
    /// The order matters. Rows are deleted before the schema changes, so the later ALTER statements
    /// act on empty tables, and the new foreign key has no existing rows to validate.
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

        
        // Message tables are cleared before the execution tables, the reverse of the order used in
        // the process-execution script. Each call is its own statement, so a missing table fails
        // only that call.
        commandExecutor.ExecuteNonQuery("DELETE FROM [NSB].[ExecutionsEndpoint]");
        commandExecutor.ExecuteNonQuery("DELETE FROM [NSB].[ExecutionsEndpoint.Delayed]");
        commandExecutor.ExecuteNonQuery("DELETE FROM [NSB].[CoreEndpoint]");
        commandExecutor.ExecuteNonQuery("DELETE FROM [NSB].[CoreEndpoint.Delayed]");
        commandExecutor.ExecuteNonQuery("DELETE FROM [NSB].[SubscriptionRouting]");


        // Unlike the process-execution script, this list runs with no existence check. Every table
        // named must exist, including RetentionParallelSlot,
        // PlannedExecution<MachineRetentionExecution> and ParallelRetentionExecution, or the batch
        // fails.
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
        
        // Remove the problematic FK constraints first
        commandExecutor.ExecuteNonQuery("ALTER TABLE [Executions].[KnownExecutionError] DROP CONSTRAINT [FK_KnownExecutionError_ParallelRetentionExecution_ParallelRetentionExecutionId];");
        // SQL Server refuses to drop a table that a foreign key still references. Both constraints
        // pointing at ParallelRetentionExecution must go before the DROP TABLE further down.
        commandExecutor.ExecuteNonQuery("ALTER TABLE [Executions].[StepExecutionBase] DROP CONSTRAINT [FK_StepExecutionBase_ParallelRetentionExecution_ParallelRetentionExecutionId];");
        
        // Drop the unused tables
        commandExecutor.ExecuteNonQuery("DROP TABLE [Executions].[RetentionParallelSlot];");
        // This table goes before ParallelRetentionExecution in the sequence. Keep that order if
        // more drops are added.
        commandExecutor.ExecuteNonQuery("DROP TABLE [Executions].[PlannedExecution<MachineRetentionExecution>];");
        // This drop succeeds only because both referencing foreign keys were removed above.
        commandExecutor.ExecuteNonQuery("DROP TABLE [Executions].[ParallelRetentionExecution];");
        
        // Remove the ParallelRetentionExecutionId columns
        commandExecutor.ExecuteNonQuery("DROP INDEX [IX_StepExecutionBase_ParallelRetentionExecutionId] ON [Executions].[StepExecutionBase];");
        // SQL Server cannot drop a column that an index still uses, so both indexes are dropped
        // before the column drops below.
        commandExecutor.ExecuteNonQuery("DROP INDEX [IX_KnownExecutionError_ParallelRetentionExecutionId] ON [Executions].[KnownExecutionError];");
        // A default constraint's name may be generated by the server, so it is read from
        // sys.default_constraints and dropped through dynamic SQL. When no default exists, @var0
        // stays NULL, the EXEC is skipped, and the column drop runs directly.
        commandExecutor.ExecuteNonQuery("DECLARE @var0 sysname;\nSELECT @var0 = [d].[name]\nFROM [sys].[default_constraints] [d]\nINNER JOIN [sys].[columns] [c] ON [d].[parent_column_id] = [c].[column_id] AND [d].[parent_object_id] = [c].[object_id]\nWHERE ([d].[parent_object_id] = OBJECT_ID(N'[Executions].[StepExecutionBase]') AND [c].[name] = N'ParallelRetentionExecutionId');\nIF @var0 IS NOT NULL EXEC(N'ALTER TABLE [Executions].[StepExecutionBase] DROP CONSTRAINT [' + @var0 + '];');\nALTER TABLE [Executions].[StepExecutionBase] DROP COLUMN [ParallelRetentionExecutionId];");
        // This repeats the same default-constraint lookup and column drop for KnownExecutionError,
        // using a separate variable, @var1.
        commandExecutor.ExecuteNonQuery("DECLARE @var1 sysname;\nSELECT @var1 = [d].[name]\nFROM [sys].[default_constraints] [d]\nINNER JOIN [sys].[columns] [c] ON [d].[parent_column_id] = [c].[column_id] AND [d].[parent_object_id] = [c].[object_id]\nWHERE ([d].[parent_object_id] = OBJECT_ID(N'[Executions].[KnownExecutionError]') AND [c].[name] = N'ParallelRetentionExecutionId');\nIF @var1 IS NOT NULL EXEC(N'ALTER TABLE [Executions].[KnownExecutionError] DROP CONSTRAINT [' + @var1 + '];');\nALTER TABLE [Executions].[KnownExecutionError] DROP COLUMN [ParallelRetentionExecutionId];");
        
        // Add OctoParallel column
        commandExecutor.ExecuteNonQuery("ALTER TABLE [Executions].[StepExecutionBase] ADD [OctoParallel] nvarchar(max) NULL;");
        
        // Add ApplyRetentionStepExecutionId column and foreign key constraint
        commandExecutor.ExecuteNonQuery("ALTER TABLE [Executions].[MachineRetentionExecution] ADD [ApplyRetentionStepExecutionId] nvarchar(450) NULL;");
        // The index on the new column is created before the foreign key that uses it. The column
        // is nullable, so rows without a step link are allowed.
        commandExecutor.ExecuteNonQuery("CREATE INDEX [IX_MachineRetentionExecution_ApplyRetentionStepExecutionId] ON [Executions].[MachineRetentionExecution] ([ApplyRetentionStepExecutionId]);");
        // The foreign key ties ApplyRetentionStepExecutionId to StepExecutionBase.Id. NULL values
        // are not checked, and the table was emptied above.
        commandExecutor.ExecuteNonQuery("ALTER TABLE [Executions].[MachineRetentionExecution] ADD CONSTRAINT [FK_MachineRetentionExecution_StepExecutionBase_ApplyRetentionStepExecutionId] FOREIGN KEY ([ApplyRetentionStepExecutionId]) REFERENCES [Executions].[StepExecutionBase] ([Id]);");
    }
}
