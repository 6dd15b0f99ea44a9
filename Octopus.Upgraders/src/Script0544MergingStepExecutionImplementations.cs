/*
 * Repeats the cancel-and-clear sequence of Script0542, then reshapes the step tables. It drops
 * ProcessStepExecution and the StepCompleted column, renames FailureOccurredAtStepLevel to
 * IsCompleted, and links StepExecutionBase to ParallelMachineExecution through a new nullable
 * column, index and foreign key. Clearing the rows first means no step data survives for the
 * dropped or renamed columns. It also means the new foreign key is created with no existing rows
 * to check. Export sets are left unchanged.
 */
using Octopus.Core.Initialization;
using DbUp.Engine.Output;
using Octopus.Upgraders.ExportSet;
using Octopus.Upgraders;

namespace Octopus.Upgraders.UpgradeScripts
{
    public class Script0544MergingStepExecutionImplementations : UpgradeScript
    {
        public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
        {
        }

        public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
        {
            // Unfinished V2Resilient tasks are marked Canceled before their execution records are
            // deleted, as in Script0542.
            commandExecutor.ExecuteNonQuery(@"UPDATE s 
SET s.State = 'Canceled'
FROM dbo.ServerTask s
WHERE s.State IN ('Executing', 'Cancelling', 'Queued', 'New') AND s.ExecutionPipeline = 'V2Resilient'
");
            commandExecutor.ExecuteNonQuery(@"DELETE FROM [NSB].[ExecutionsEndpoint]");
            commandExecutor.ExecuteNonQuery(@"DELETE FROM [NSB].[ExecutionsEndpoint.Delayed]");
            commandExecutor.ExecuteNonQuery(@"DELETE FROM [NSB].[CoreEndpoint]");
            commandExecutor.ExecuteNonQuery(@"DELETE FROM [NSB].[CoreEndpoint.Delayed]");
            commandExecutor.ExecuteNonQuery(@"DELETE FROM [NSB].[SubscriptionRouting]");
            commandExecutor.ExecuteNonQuery(@"DELETE from [Executions].[BaseInterruptionExecution]");
            commandExecutor.ExecuteNonQuery(@"DELETE FROM [Executions].[ServiceMessageProperty]");
            commandExecutor.ExecuteNonQuery(@"DELETE FROM [Executions].[ServiceMessage]");
            commandExecutor.ExecuteNonQuery(@"DELETE FROM [Executions].[TaskLogState]");
            commandExecutor.ExecuteNonQuery(@"DELETE FROM [Executions].[DeferredActionArgs<WriteEventArgs>]");
            commandExecutor.ExecuteNonQuery(@"DELETE FROM [Executions].[SensitiveValueMaskerState<WriteEventArgs>]");
            commandExecutor.ExecuteNonQuery(@"DELETE FROM [Executions].[SensitiveDataMaskState<WriteEventArgs>]");
            commandExecutor.ExecuteNonQuery(@"DELETE FROM [Executions].[WriteEventArgs]");
            commandExecutor.ExecuteNonQuery(@"DELETE FROM [Executions].[ScriptExecution]");
            commandExecutor.ExecuteNonQuery(@"DELETE FROM [Executions].[ScriptOutputFilterState]");
            commandExecutor.ExecuteNonQuery(@"DELETE FROM [Executions].[ActionExecution]");
            commandExecutor.ExecuteNonQuery(@"DELETE FROM [Executions].[TransientErrorDetectionForActionDispatcherExecution]");
            commandExecutor.ExecuteNonQuery(@"DELETE FROM [Executions].[GuidanceForActionDispatcherExecution]");
            commandExecutor.ExecuteNonQuery(@"DELETE FROM [Executions].[BaseDispatcherExecution]");
            commandExecutor.ExecuteNonQuery(@"DELETE FROM [Executions].[BaseWorkerLeasingExecution]");
            commandExecutor.ExecuteNonQuery(@"DELETE FROM [Executions].[BaseWorkerReleasingExecution]");
            commandExecutor.ExecuteNonQuery(@"DELETE FROM [Executions].[BaseActionExecutorExecution]");
            commandExecutor.ExecuteNonQuery(@"DELETE FROM [Executions].[CalamariExecution]");
            commandExecutor.ExecuteNonQuery(@"DELETE FROM [Executions].[AcquisitionTaskPlanExecution]");
            // StepExecutionBase is emptied here, so the column changes below run on an empty
            // table.
            commandExecutor.ExecuteNonQuery(@"DELETE FROM [Executions].[StepExecutionBase]");
            commandExecutor.ExecuteNonQuery(@"DELETE FROM [Executions].[ProcessStepExecution]");
            commandExecutor.ExecuteNonQuery(@"DELETE FROM [Executions].[MachineExecutionParallelSlot]");
            commandExecutor.ExecuteNonQuery(@"DELETE FROM [Executions].[PlannedExecution<MachineExecution>]");
            commandExecutor.ExecuteNonQuery(@"DELETE FROM [Executions].[KnownExecutionError]");
            commandExecutor.ExecuteNonQuery(@"DELETE FROM [Executions].[ParallelMachineExecution]");
            commandExecutor.ExecuteNonQuery(@"DELETE FROM [Executions].[ProcessExecutions]");
            commandExecutor.ExecuteNonQuery(@"DELETE FROM [Executions].[MachineExecution]");
            // ProcessStepExecution was emptied above, and dropping it removes the table entirely.
            // DROP TABLE fails if another table still has a foreign key pointing at it.
            commandExecutor.ExecuteNonQuery(
                @"DROP TABLE [Executions].[ProcessStepExecution];");
            // SQL Server refuses to drop a column that a default constraint is bound to, and such
            // a constraint may carry a generated name. So the batch finds the constraint through
            // sys.default_constraints joined to sys.columns on table and column, drops it with
            // dynamic SQL, then drops StepCompleted. If no default exists, @var0 stays NULL and
            // only the column drop runs.
            commandExecutor.ExecuteNonQuery(
                @"DECLARE @var0 sysname;
SELECT @var0 = [d].[name]
FROM [sys].[default_constraints] [d]
INNER JOIN [sys].[columns] [c] ON [d].[parent_column_id] = [c].[column_id] AND [d].[parent_object_id] = [c].[object_id]
WHERE ([d].[parent_object_id] = OBJECT_ID(N'[Executions].[StepExecutionBase]') AND [c].[name] = N'StepCompleted');
IF @var0 IS NOT NULL EXEC(N'ALTER TABLE [Executions].[StepExecutionBase] DROP CONSTRAINT [' + @var0 + '];');
ALTER TABLE [Executions].[StepExecutionBase] DROP COLUMN [StepCompleted];");
            // The column keeps its type under the new name. Because the table was emptied above,
            // no old FailureOccurredAtStepLevel values are carried into IsCompleted.
            commandExecutor.ExecuteNonQuery(
                @"EXEC sp_rename N'[Executions].[StepExecutionBase].[FailureOccurredAtStepLevel]', N'IsCompleted', N'COLUMN';");
            // Being nullable, the column can be added without a default value.
            commandExecutor.ExecuteNonQuery(
                @"ALTER TABLE [Executions].[StepExecutionBase] ADD [ParallelMachineExecutionId] uniqueidentifier NULL;");
            // The index on the new foreign key column is created before the constraint that uses
            // that column.
            commandExecutor.ExecuteNonQuery(
                @"CREATE INDEX [IX_StepExecutionBase_ParallelMachineExecutionId] ON [Executions].[StepExecutionBase] ([ParallelMachineExecutionId]);");
            // Added last, once the column exists. From here on each ParallelMachineExecutionId
            // must be NULL or match an Id in ParallelMachineExecution.
            commandExecutor.ExecuteNonQuery(
                @"ALTER TABLE [Executions].[StepExecutionBase] ADD CONSTRAINT [FK_StepExecutionBase_ParallelMachineExecution_ParallelMachineExecutionId] FOREIGN KEY ([ParallelMachineExecutionId]) REFERENCES [Executions].[ParallelMachineExecution] ([Id]);");
        }
    }
}
