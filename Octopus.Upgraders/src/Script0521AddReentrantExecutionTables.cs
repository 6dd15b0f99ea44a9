/*
 * Reshapes the Executions schema for a new execution model. It first sets matching in-flight
 * V2Resilient server tasks to Canceled, then empties the listed Executions tables. Next it drops
 * ActionExecution and several StepExecutionBase and MachineExecution columns, renames other
 * MachineExecution columns, and creates new action, parallel machine, planned execution, process
 * step and slot tables. The steps follow dependency order: rows go before schema changes,
 * constraints and indexes go before the objects they guard, and referenced tables are created
 * before the tables that point at them. Foreign keys to the new tables are added last.
 * UpgradeExportSet changes nothing.
 */
using DbUp.Engine.Output;
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;

namespace Octopus.Upgraders.UpgradeScripts
{
    public class Script0521AddReentrantExecutionTables : UpgradeScript
    {
        /// <summary>
        /// Only SQL structures and rows change here, so export sets are left as they are.
        /// </summary>
        public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
        {
        }

        public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
        {
            // V2Resilient tasks still in New, Queued, Executing or Cancelling become Canceled, so
            // none stays active once the execution rows are deleted below. Tasks on other
            // pipelines, and tasks in any other state, keep their state.
            commandExecutor.ExecuteNonQuery(@"UPDATE s 
SET s.State = 'Canceled'
FROM dbo.ServerTask s
WHERE s.State IN ('Executing', 'Cancelling', 'Queued', 'New') AND s.ExecutionPipeline = 'V2Resilient'
" );

            // Reset the execution tables to start again
            commandExecutor.ExecuteNonQuery(@"DELETE FROM Executions.[ServiceMessageProperty]
" );
            commandExecutor.ExecuteNonQuery(@"DELETE FROM Executions.[ServiceMessage]
" );
            commandExecutor.ExecuteNonQuery(@"DELETE FROM Executions.[ScriptExecution]
" );
            commandExecutor.ExecuteNonQuery(@"DELETE FROM Executions.[ScriptOutputFilterState]
" );
            commandExecutor.ExecuteNonQuery(@"DELETE FROM Executions.[AcquisitionTaskPlanExecution]
" );
            commandExecutor.ExecuteNonQuery(@"DELETE FROM Executions.[CalamariExecution]
" );
            commandExecutor.ExecuteNonQuery(@"DELETE FROM Executions.[ActionExecution]
" );
            commandExecutor.ExecuteNonQuery(@"DELETE FROM Executions.[MachineExecution]
" );
            commandExecutor.ExecuteNonQuery(@"DELETE FROM Executions.[StepExecutionBase]
" );
            commandExecutor.ExecuteNonQuery(@"DELETE FROM Executions.[TaskLogState]
" );
            commandExecutor.ExecuteNonQuery(@"DELETE FROM Executions.[DeploymentExecutions]
" );
            commandExecutor.ExecuteNonQuery(@"DELETE FROM Executions.[DeferredActionArgs<WriteEventArgs>]
" );
            commandExecutor.ExecuteNonQuery(@"DELETE FROM Executions.[SensitiveValueMaskerState<WriteEventArgs>]
" );
            commandExecutor.ExecuteNonQuery(@"DELETE FROM Executions.[SensitiveDataMaskState<WriteEventArgs>]
" );
            commandExecutor.ExecuteNonQuery(@"DELETE FROM Executions.[WriteEventArgs]
" );
            commandExecutor.ExecuteNonQuery(@"DELETE FROM [Executions].[KnownExecutionError];
" );

            // SQL Server will not drop a table that a foreign key still references, so this key
            // goes before ActionExecution is dropped. An equivalent key to ActionExecutionBase is
            // added at the end.
            commandExecutor.ExecuteNonQuery(
                @"ALTER TABLE [Executions].[CalamariExecution] DROP CONSTRAINT [FK_CalamariExecution_ActionExecution_ActionExecutionId];
" );
            
            // This key and the index dropped next both depend on MachineExecution.StepExecutionId,
            // and that column cannot be dropped while either exists.
            commandExecutor.ExecuteNonQuery(
                @"ALTER TABLE [Executions].[MachineExecution] DROP CONSTRAINT [FK_MachineExecution_StepExecutionBase_StepExecutionId];
" );

            // CalamariExecution.ActionExecutionId is pointed at ActionExecutionBase once that
            // table has been created below.
            commandExecutor.ExecuteNonQuery(@"DROP TABLE [Executions].[ActionExecution];
" );
            
            commandExecutor.ExecuteNonQuery(@"DROP INDEX [IX_MachineExecution_StepExecutionId] ON [Executions].[MachineExecution];
" );
            
            // Default constraints can carry generated names, so the name is read from
            // sys.default_constraints for this table and column. It is dropped through dynamic SQL
            // before the column, because SQL Server refuses to drop a column with a bound default.
            // When no default exists, @var0 stays NULL and only the column is dropped. The next
            // three batches repeat this pattern.
            commandExecutor.ExecuteNonQuery(
                @"DECLARE @var0 sysname;
SELECT @var0 = [d].[name]
FROM [sys].[default_constraints] [d]
INNER JOIN [sys].[columns] [c] ON [d].[parent_column_id] = [c].[column_id] AND [d].[parent_object_id] = [c].[object_id]
WHERE ([d].[parent_object_id] = OBJECT_ID(N'[Executions].[StepExecutionBase]') AND [c].[name] = N'OnTaskFailure');
IF @var0 IS NOT NULL EXEC(N'ALTER TABLE [Executions].[StepExecutionBase] DROP CONSTRAINT [' + @var0 + '];');
ALTER TABLE [Executions].[StepExecutionBase] DROP COLUMN [OnTaskFailure];
" );
            
            commandExecutor.ExecuteNonQuery(
                @"DECLARE @var1 sysname;
SELECT @var1 = [d].[name]
FROM [sys].[default_constraints] [d]
INNER JOIN [sys].[columns] [c] ON [d].[parent_column_id] = [c].[column_id] AND [d].[parent_object_id] = [c].[object_id]
WHERE ([d].[parent_object_id] = OBJECT_ID(N'[Executions].[StepExecutionBase]') AND [c].[name] = N'Parallelism');
IF @var1 IS NOT NULL EXEC(N'ALTER TABLE [Executions].[StepExecutionBase] DROP CONSTRAINT [' + @var1 + '];');
ALTER TABLE [Executions].[StepExecutionBase] DROP COLUMN [Parallelism];
" );
            
            commandExecutor.ExecuteNonQuery(
                @"DECLARE @var2 sysname;
SELECT @var2 = [d].[name]
FROM [sys].[default_constraints] [d]
INNER JOIN [sys].[columns] [c] ON [d].[parent_column_id] = [c].[column_id] AND [d].[parent_object_id] = [c].[object_id]
WHERE ([d].[parent_object_id] = OBJECT_ID(N'[Executions].[StepExecutionBase]') AND [c].[name] = N'ServerTaskCorrelationId');
IF @var2 IS NOT NULL EXEC(N'ALTER TABLE [Executions].[StepExecutionBase] DROP CONSTRAINT [' + @var2 + '];');
ALTER TABLE [Executions].[StepExecutionBase] DROP COLUMN [ServerTaskCorrelationId];
" );

            // StepExecutionId lost its foreign key and index above, so once any default is removed
            // the column drop can succeed.
            commandExecutor.ExecuteNonQuery(
                @"DECLARE @var3 sysname;
SELECT @var3 = [d].[name]
FROM [sys].[default_constraints] [d]
INNER JOIN [sys].[columns] [c] ON [d].[parent_column_id] = [c].[column_id] AND [d].[parent_object_id] = [c].[object_id]
WHERE ([d].[parent_object_id] = OBJECT_ID(N'[Executions].[MachineExecution]') AND [c].[name] = N'StepExecutionId');
IF @var3 IS NOT NULL EXEC(N'ALTER TABLE [Executions].[MachineExecution] DROP CONSTRAINT [' + @var3 + '];');
ALTER TABLE [Executions].[MachineExecution] DROP COLUMN [StepExecutionId];
" );

            // sp_rename keeps each column's type and nullability. MachineExecution was emptied
            // above, so no old value carries over under a new name; for example, a HasStarted flag
            // is never read as IsCompleted.
            commandExecutor.ExecuteNonQuery(
                @"EXEC sp_rename N'[Executions].[MachineExecution].[ServerTaskCorrelationId]', N'RootCorrelationId', N'COLUMN';
" );
            commandExecutor.ExecuteNonQuery(
                @"EXEC sp_rename N'[Executions].[MachineExecution].[LogCorrelationId]', N'MachineName', N'COLUMN';
" );
            commandExecutor.ExecuteNonQuery(
                @"EXEC sp_rename N'[Executions].[MachineExecution].[HasStarted]', N'IsCompleted', N'COLUMN';
" );
            commandExecutor.ExecuteNonQuery(
                @"EXEC sp_rename N'[Executions].[MachineExecution].[DeploymentTargetId]', N'InContextDeploymentTargetId', N'COLUMN';
" );
            commandExecutor.ExecuteNonQuery(
                @"EXEC sp_rename N'[Executions].[MachineExecution].[DeploymentExecutionId]', N'InContextCorrelationId', N'COLUMN';
" );
            
            // The named default of 0 lets a NOT NULL column be added and gives false to later
            // inserts that omit it.
            commandExecutor.ExecuteNonQuery(
                @"ALTER TABLE [Executions].[StepExecutionBase] ADD [HasFinalisedCompletedStep] bit NOT NULL CONSTRAINT DF_StepExecutionBase_HasFinalisedCompletedStep DEFAULT CAST(0 AS bit);
" );
            
            // The column is added now, but its foreign key is added only at the end, after
            // ParallelMachineExecution exists. It is nullable, so rows may leave it empty.
            commandExecutor.ExecuteNonQuery(
                @"ALTER TABLE [Executions].[KnownExecutionError] ADD [ParallelMachineExecutionId] uniqueidentifier NULL;
" );

            // Its foreign keys point at KnownExecutionError and MachineExecution, which already
            // exist. Only Id, ExecutionOrder, Discriminator and IsCompleted are required; the
            // other columns are nullable and may stay empty.
            commandExecutor.ExecuteNonQuery(@"CREATE TABLE [Executions].[ActionExecutionBase] (
    [Id] nvarchar(450) NOT NULL,
    [ExecutionOrder] int NOT NULL,
    [Discriminator] nvarchar(21) NOT NULL,
    [MachineExecutionId] nvarchar(450) NULL,
    [WorkerLeasingExecution] nvarchar(max) NULL,
    [ExecuteOnDeploymentTarget] bit NULL,
    [PlanForRetentionPolicyPlanning] bit NULL,
    [DeploymentTargetId] nvarchar(max) NULL,
    [PlannedActionId] nvarchar(max) NULL,
    [LogCorrelationId] nvarchar(max) NULL,
    [WorkerName] nvarchar(max) NULL,
    [InContextTargetName] nvarchar(max) NULL,
    [TransientErrorDetected] bit NULL,
    [ErrorId] uniqueidentifier NULL,
    [IsCompleted] bit NOT NULL,
    CONSTRAINT [PK_ActionExecutionBase] PRIMARY KEY ([Id]),
    CONSTRAINT [FK_ActionExecutionBase_KnownExecutionError_ErrorId] FOREIGN KEY ([ErrorId]) REFERENCES [Executions].[KnownExecutionError] ([Id]),
    CONSTRAINT [FK_ActionExecutionBase_MachineExecution_MachineExecutionId] FOREIGN KEY ([MachineExecutionId]) REFERENCES [Executions].[MachineExecution] ([Id])
);
" );
            
            // Created before the three tables below and the KnownExecutionError key, because all
            // of them reference its Id.
            commandExecutor.ExecuteNonQuery(@"CREATE TABLE [Executions].[ParallelMachineExecution] (
    [Id] uniqueidentifier NOT NULL,
    [IsCompleted] bit NOT NULL,
    [OnTaskFailure] int NOT NULL,
    [ShortCircuitOctoParallelExecution] bit NOT NULL,
    [IsCancelled] bit NOT NULL,
    CONSTRAINT [PK_ParallelMachineExecution] PRIMARY KEY ([Id])
);
" );

            // Must exist before MachineExecutionParallelSlot, whose CurrentExecutionId references
            // it. The angle brackets are part of the table name and depend on the square-bracket
            // quoting.
            commandExecutor.ExecuteNonQuery(
                @"CREATE TABLE [Executions].[PlannedExecution<MachineExecution>] (
    [Id] uniqueidentifier NOT NULL,
    [WorkItemId] nvarchar(450) NULL,
    [Name] nvarchar(max) NOT NULL,
    [CorrelationId] nvarchar(max) NOT NULL,
    [ParallelMachineExecutionId] uniqueidentifier NULL,
    CONSTRAINT [PK_PlannedExecution<MachineExecution>] PRIMARY KEY ([Id]),
    CONSTRAINT [FK_PlannedExecution<MachineExecution>_MachineExecution_WorkItemId] FOREIGN KEY ([WorkItemId]) REFERENCES [Executions].[MachineExecution] ([Id]),
    CONSTRAINT [FK_PlannedExecution<MachineExecution>_ParallelMachineExecution_ParallelMachineExecutionId] FOREIGN KEY ([ParallelMachineExecutionId]) REFERENCES [Executions].[ParallelMachineExecution] ([Id])
);
");

            // References DeploymentExecutions, which was emptied but kept, and
            // ParallelMachineExecution. Both foreign key columns are nullable.
            commandExecutor.ExecuteNonQuery(@"CREATE TABLE [Executions].[ProcessStepExecution] (
    [Id] nvarchar(450) NOT NULL,
    [PlannedStep] nvarchar(max) NOT NULL,
    [ParallelMachineExecutionId] uniqueidentifier NULL,
    [HasFinalisedCompletedStep] bit NOT NULL,
    [DeploymentExecutionId] nvarchar(450) NULL,
    [IsCompleted] bit NOT NULL,
    CONSTRAINT [PK_ProcessStepExecution] PRIMARY KEY ([Id]),
    CONSTRAINT [FK_ProcessStepExecution_DeploymentExecutions_DeploymentExecutionId] FOREIGN KEY ([DeploymentExecutionId]) REFERENCES [Executions].[DeploymentExecutions] ([Id]),
    CONSTRAINT [FK_ProcessStepExecution_ParallelMachineExecution_ParallelMachineExecutionId] FOREIGN KEY ([ParallelMachineExecutionId]) REFERENCES [Executions].[ParallelMachineExecution] ([Id])
);
" );

            // A slot may reference a ParallelMachineExecution and, through CurrentExecutionId, a
            // PlannedExecution row. Either may be NULL.
            commandExecutor.ExecuteNonQuery(@"CREATE TABLE [Executions].[MachineExecutionParallelSlot] (
    [Id] uniqueidentifier NOT NULL,
    [ParallelMachineExecutionId] uniqueidentifier NULL,
    [CurrentExecutionId] uniqueidentifier NULL,
    CONSTRAINT [PK_MachineExecutionParallelSlot] PRIMARY KEY ([Id]),
    CONSTRAINT [FK_MachineExecutionParallelSlot_ParallelMachineExecution_ParallelMachineExecutionId] FOREIGN KEY ([ParallelMachineExecutionId]) REFERENCES [Executions].[ParallelMachineExecution] ([Id]),
    CONSTRAINT [FK_MachineExecutionParallelSlot_PlannedExecution<MachineExecution>_CurrentExecutionId] FOREIGN KEY ([CurrentExecutionId]) REFERENCES [Executions].[PlannedExecution<MachineExecution>] ([Id])
);
");

            // SQL Server does not index foreign key columns by itself, so the foreign key columns
            // created or added above get nonclustered indexes here. These serve joins and the
            // checks run when referenced rows are deleted.
            commandExecutor.ExecuteNonQuery(
                @"CREATE INDEX [IX_KnownExecutionError_ParallelMachineExecutionId] ON [Executions].[KnownExecutionError] ([ParallelMachineExecutionId]);
" );
            
            commandExecutor.ExecuteNonQuery(
                @"CREATE INDEX [IX_ActionExecutionBase_ErrorId] ON [Executions].[ActionExecutionBase] ([ErrorId]);
" );
            
            commandExecutor.ExecuteNonQuery(
                @"CREATE INDEX [IX_ActionExecutionBase_MachineExecutionId] ON [Executions].[ActionExecutionBase] ([MachineExecutionId]);
" );
            
            commandExecutor.ExecuteNonQuery(
                @"CREATE INDEX [IX_MachineExecutionParallelSlot_CurrentExecutionId] ON [Executions].[MachineExecutionParallelSlot] ([CurrentExecutionId]);
" );
            
            commandExecutor.ExecuteNonQuery(
                @"CREATE INDEX [IX_MachineExecutionParallelSlot_ParallelMachineExecutionId] ON [Executions].[MachineExecutionParallelSlot] ([ParallelMachineExecutionId]);
" );
            
            commandExecutor.ExecuteNonQuery(
                @"CREATE INDEX [IX_PlannedExecution<MachineExecution>_ParallelMachineExecutionId] ON [Executions].[PlannedExecution<MachineExecution>] ([ParallelMachineExecutionId]);
" );
            
            commandExecutor.ExecuteNonQuery(
                @"CREATE INDEX [IX_PlannedExecution<MachineExecution>_WorkItemId] ON [Executions].[PlannedExecution<MachineExecution>] ([WorkItemId]);
" );
            commandExecutor.ExecuteNonQuery(
                @"CREATE INDEX [IX_ProcessStepExecution_DeploymentExecutionId] ON [Executions].[ProcessStepExecution] ([DeploymentExecutionId]);
" );
            
            commandExecutor.ExecuteNonQuery(
                @"CREATE INDEX [IX_ProcessStepExecution_ParallelMachineExecutionId] ON [Executions].[ProcessStepExecution] ([ParallelMachineExecutionId]);
" );

            // Restores the CalamariExecution link dropped earlier, now aimed at
            // ActionExecutionBase. Adding it last ensures the target table exists.
            commandExecutor.ExecuteNonQuery(
                @"ALTER TABLE [Executions].[CalamariExecution] ADD CONSTRAINT [FK_CalamariExecution_ActionExecutionBase_ActionExecutionId] FOREIGN KEY ([ActionExecutionId]) REFERENCES [Executions].[ActionExecutionBase] ([Id]);
" );
            
            // Added only now because ParallelMachineExecution did not exist when the column was
            // added. KnownExecutionError was emptied above, so no existing row can fail the check.
            commandExecutor.ExecuteNonQuery(
                @"ALTER TABLE [Executions].[KnownExecutionError] ADD CONSTRAINT [FK_KnownExecutionError_ParallelMachineExecution_ParallelMachineExecutionId] FOREIGN KEY ([ParallelMachineExecutionId]) REFERENCES [Executions].[ParallelMachineExecution] ([Id]);
");


        }
    }
}
