/*
 * Cancels unfinished V2Resilient tasks and empties the NSB and Executions tables again, this time
 * without ProcessStepExecution, which Script0544 dropped. It then removes the link from steps to
 * ProcessExecutions and adds CurrentlyExecutingStepsExecution as a new parent for running steps.
 * ProcessExecutions and KnownExecutionError gain nullable references to this parent. New
 * PlannedExecution<StepExecutionBase> and StepsExecutionParallelSlot tables tie steps and slots to
 * it. Order matters throughout: constraints and indexes go before the columns they cover, and
 * referenced tables are created before the tables or constraints that point at them. Export sets
 * are left unchanged.
 */
using Octopus.Core.Initialization;
using DbUp.Engine.Output;
using Octopus.Upgraders.ExportSet;
using Octopus.Upgraders;

namespace Octopus.Upgraders.UpgradeScripts
{
    public class Script0546AddingCurrentlyRunningStepsExecution : UpgradeScript
    {
        public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
        {
        }

        public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
        {
            // Marks unfinished V2Resilient tasks Canceled before the execution rows behind them
            // are deleted.
            commandExecutor.ExecuteNonQuery(@"UPDATE s 
SET s.State = 'Canceled'
FROM dbo.ServerTask s
WHERE s.State IN ('Executing', 'Cancelling', 'Queued', 'New') AND s.ExecutionPipeline = 'V2Resilient'
");
            // Clears the NSB endpoint, delayed and subscription routing tables, as in Script0542.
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
            // StepExecutionBase is emptied before ParallelMachineExecution and ProcessExecutions.
            // Its foreign keys to those tables, added by Script0544 and Script0545, would
            // otherwise block their deletes.
            commandExecutor.ExecuteNonQuery(@"DELETE FROM [Executions].[StepExecutionBase]");
            commandExecutor.ExecuteNonQuery(@"DELETE FROM [Executions].[MachineExecutionParallelSlot]");
            commandExecutor.ExecuteNonQuery(@"DELETE FROM [Executions].[PlannedExecution<MachineExecution>]");
            commandExecutor.ExecuteNonQuery(@"DELETE FROM [Executions].[KnownExecutionError]");
            commandExecutor.ExecuteNonQuery(@"DELETE FROM [Executions].[ParallelMachineExecution]");
            commandExecutor.ExecuteNonQuery(@"DELETE FROM [Executions].[ProcessExecutions]");
            commandExecutor.ExecuteNonQuery(@"DELETE FROM [Executions].[MachineExecution]");

            // This foreign key is dropped first because SQL Server will not drop
            // ProcessExecutionId while a constraint references it.
            commandExecutor.ExecuteNonQuery(@"
ALTER TABLE [Executions].[StepExecutionBase] DROP CONSTRAINT [FK_StepExecutionBase_ProcessExecutions_ProcessExecutionId];");
            
            // The index is dropped for the same reason, before its column goes.
            commandExecutor.ExecuteNonQuery(@"
DROP INDEX [IX_StepExecutionBase_ProcessExecutionId] ON [Executions].[StepExecutionBase];");
            
            // Finds and drops any default constraint on HasFinalisedCompletedStep, then drops the
            // column. If no default exists, @var0 stays NULL and only the column drop runs.
            commandExecutor.ExecuteNonQuery(@"
DECLARE @var0 sysname;
SELECT @var0 = [d].[name]
FROM [sys].[default_constraints] [d]
INNER JOIN [sys].[columns] [c] ON [d].[parent_column_id] = [c].[column_id] AND [d].[parent_object_id] = [c].[object_id]
WHERE ([d].[parent_object_id] = OBJECT_ID(N'[Executions].[StepExecutionBase]') AND [c].[name] = N'HasFinalisedCompletedStep');
IF @var0 IS NOT NULL EXEC(N'ALTER TABLE [Executions].[StepExecutionBase] DROP CONSTRAINT [' + @var0 + '];');
ALTER TABLE [Executions].[StepExecutionBase] DROP COLUMN [HasFinalisedCompletedStep];");
            
            // The same sequence for ProcessExecutionId, whose foreign key and index are already
            // gone by this point.
            commandExecutor.ExecuteNonQuery(@"
DECLARE @var1 sysname;
SELECT @var1 = [d].[name]
FROM [sys].[default_constraints] [d]
INNER JOIN [sys].[columns] [c] ON [d].[parent_column_id] = [c].[column_id] AND [d].[parent_object_id] = [c].[object_id]
WHERE ([d].[parent_object_id] = OBJECT_ID(N'[Executions].[StepExecutionBase]') AND [c].[name] = N'ProcessExecutionId');
IF @var1 IS NOT NULL EXEC(N'ALTER TABLE [Executions].[StepExecutionBase] DROP CONSTRAINT [' + @var1 + '];');
ALTER TABLE [Executions].[StepExecutionBase] DROP COLUMN [ProcessExecutionId];");
            
            // The new columns are nullable, so they need no default on existing tables. Their
            // foreign keys are added at the end, once the referenced table exists.
            commandExecutor.ExecuteNonQuery(@"
ALTER TABLE [Executions].[ProcessExecutions] ADD [CurrentlyExecutingStepsExecutionId] uniqueidentifier NULL;");
            
            commandExecutor.ExecuteNonQuery(@"
ALTER TABLE [Executions].[KnownExecutionError] ADD [CurrentlyExecutingStepsExecutionId] uniqueidentifier NULL;");
            
            // Created before every table and constraint that references it. SQL Server fills the
            // rowversion DataVersion column itself and changes it on every update of the row.
            commandExecutor.ExecuteNonQuery(@"
CREATE TABLE [Executions].[CurrentlyExecutingStepsExecution] (
    [Id] uniqueidentifier NOT NULL,
    [IsCompleted] bit NOT NULL,
    [OnTaskFailure] int NOT NULL,
    [ShortCircuitOctoParallelExecution] bit NOT NULL,
    [IsCancelled] bit NOT NULL,
    [DataVersion] rowversion NOT NULL,
    CONSTRAINT [PK_CurrentlyExecutingStepsExecution] PRIMARY KEY ([Id])
);");
            
            // WorkItemId is nvarchar(450), so its foreign key requires StepExecutionBase.Id to be
            // of a matching type. At 2 bytes per character, 450 characters fit the 900-byte index
            // key limit (450 × 2 = 900).
            commandExecutor.ExecuteNonQuery(@"
CREATE TABLE [Executions].[PlannedExecution<StepExecutionBase>] (
    [Id] uniqueidentifier NOT NULL,
    [WorkItemId] nvarchar(450) NULL,
    [Name] nvarchar(max) NOT NULL,
    [CorrelationId] nvarchar(max) NOT NULL,
    [DataVersion] rowversion NOT NULL,
    [CurrentlyExecutingStepsExecutionId] uniqueidentifier NULL,
    CONSTRAINT [PK_PlannedExecution<StepExecutionBase>] PRIMARY KEY ([Id]),
    CONSTRAINT [FK_PlannedExecution<StepExecutionBase>_CurrentlyExecutingStepsExecution_CurrentlyExecutingStepsExecutionId] FOREIGN KEY ([CurrentlyExecutingStepsExecutionId]) REFERENCES [Executions].[CurrentlyExecutingStepsExecution] ([Id]),
    CONSTRAINT [FK_PlannedExecution<StepExecutionBase>_StepExecutionBase_WorkItemId] FOREIGN KEY ([WorkItemId]) REFERENCES [Executions].[StepExecutionBase] ([Id])
);");
            
            // Created last of the new tables because it references both
            // CurrentlyExecutingStepsExecution and PlannedExecution<StepExecutionBase>. Both
            // references are nullable.
            commandExecutor.ExecuteNonQuery(@"
CREATE TABLE [Executions].[StepsExecutionParallelSlot] (
    [Id] uniqueidentifier NOT NULL,
    [CurrentlyExecutingStepsExecutionId] uniqueidentifier NULL,
    [CurrentExecutionId] uniqueidentifier NULL,
    [DataVersion] rowversion NOT NULL,
    CONSTRAINT [PK_StepsExecutionParallelSlot] PRIMARY KEY ([Id]),
    CONSTRAINT [FK_StepsExecutionParallelSlot_CurrentlyExecutingStepsExecution_CurrentlyExecutingStepsExecutionId] FOREIGN KEY ([CurrentlyExecutingStepsExecutionId]) REFERENCES [Executions].[CurrentlyExecutingStepsExecution] ([Id]),
    CONSTRAINT [FK_StepsExecutionParallelSlot_PlannedExecution<StepExecutionBase>_CurrentExecutionId] FOREIGN KEY ([CurrentExecutionId]) REFERENCES [Executions].[PlannedExecution<StepExecutionBase>] ([Id])
);");
            
            // Each new foreign key column gets its own index, including the two columns added to
            // existing tables above.
            commandExecutor.ExecuteNonQuery(@"
CREATE INDEX [IX_ProcessExecutions_CurrentlyExecutingStepsExecutionId] ON [Executions].[ProcessExecutions] ([CurrentlyExecutingStepsExecutionId]);");
            
            commandExecutor.ExecuteNonQuery(@"
CREATE INDEX [IX_KnownExecutionError_CurrentlyExecutingStepsExecutionId] ON [Executions].[KnownExecutionError] ([CurrentlyExecutingStepsExecutionId]);");
            
            commandExecutor.ExecuteNonQuery(@"
CREATE INDEX [IX_PlannedExecution<StepExecutionBase>_CurrentlyExecutingStepsExecutionId] ON [Executions].[PlannedExecution<StepExecutionBase>] ([CurrentlyExecutingStepsExecutionId]);");
            
            commandExecutor.ExecuteNonQuery(@"
CREATE INDEX [IX_PlannedExecution<StepExecutionBase>_WorkItemId] ON [Executions].[PlannedExecution<StepExecutionBase>] ([WorkItemId]);");
            
            commandExecutor.ExecuteNonQuery(@"
CREATE INDEX [IX_StepsExecutionParallelSlot_CurrentExecutionId] ON [Executions].[StepsExecutionParallelSlot] ([CurrentExecutionId]);");
            
            commandExecutor.ExecuteNonQuery(@"
CREATE INDEX [IX_StepsExecutionParallelSlot_CurrentlyExecutingStepsExecutionId] ON [Executions].[StepsExecutionParallelSlot] ([CurrentlyExecutingStepsExecutionId]);");
            
            // Foreign keys for the columns added to KnownExecutionError and ProcessExecutions are
            // added only here, because CurrentlyExecutingStepsExecution did not exist when those
            // columns were created.
            commandExecutor.ExecuteNonQuery(@"
ALTER TABLE [Executions].[KnownExecutionError] ADD CONSTRAINT [FK_KnownExecutionError_CurrentlyExecutingStepsExecution_CurrentlyExecutingStepsExecutionId] FOREIGN KEY ([CurrentlyExecutingStepsExecutionId]) REFERENCES [Executions].[CurrentlyExecutingStepsExecution] ([Id]);");
            
            commandExecutor.ExecuteNonQuery(@"
ALTER TABLE [Executions].[ProcessExecutions] ADD CONSTRAINT [FK_ProcessExecutions_CurrentlyExecutingStepsExecution_CurrentlyExecutingStepsExecutionId] FOREIGN KEY ([CurrentlyExecutingStepsExecutionId]) REFERENCES [Executions].[CurrentlyExecutingStepsExecution] ([Id]);");
        }
    }
}
