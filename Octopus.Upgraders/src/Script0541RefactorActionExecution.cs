/*
 * Rebuilds the Executions schema around a new action-execution model, working entirely in
 * UpgradeSql. First it empties the execution-state tables and the NSB tables, and cancels
 * unfinished tasks on the 'V2Resilient' pipeline. Then it reshapes ActionExecutionBase into
 * ActionExecution and creates the dispatcher, executor, worker-leasing, worker-releasing,
 * interruption, guidance and transient-error-detection tables. Each statement is a separate
 * ExecuteNonQuery call, so order matters. Data goes before the constraints and columns that guard
 * it, and foreign keys go before the primary key they reference. New tables are created before
 * anything that points at them.
 */
using DbUp.Engine;
using DbUp.Engine.Output;
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;

namespace Octopus.Upgraders.UpgradeScripts;

public class Script0541RefactorActionExecution : UpgradeScript
{
    /// <summary>
    /// Left empty, so export sets pass through this step unchanged.
    /// </summary>
    public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
    {
    }

    public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
    {
        // Empties every execution-state table, so no existing rows have to be carried into the new
        // shape. Later steps rely on these tables being empty, such as the new primary key and the
        // NOT NULL changes. For the keys shown, referencing rows are deleted before the rows they
        // reference. CalamariExecution goes before ActionExecutionBase, which goes before
        // KnownExecutionError and MachineExecution. Moving a referenced table earlier could make
        // its DELETE fail on a foreign key.
        commandExecutor.ExecuteNonQuery("DELETE FROM [Executions].[ServiceMessageProperty]");
        commandExecutor.ExecuteNonQuery("DELETE FROM [Executions].[ServiceMessage]");
        commandExecutor.ExecuteNonQuery("DELETE FROM [Executions].[TaskLogState]");
        commandExecutor.ExecuteNonQuery("DELETE FROM [Executions].[DeferredActionArgs<WriteEventArgs>]");
        commandExecutor.ExecuteNonQuery("DELETE FROM [Executions].[SensitiveValueMaskerState<WriteEventArgs>]");
        commandExecutor.ExecuteNonQuery("DELETE FROM [Executions].[SensitiveDataMaskState<WriteEventArgs>]");
        commandExecutor.ExecuteNonQuery("DELETE FROM [Executions].[WriteEventArgs]");
        commandExecutor.ExecuteNonQuery("DELETE FROM [Executions].[ScriptExecution]");
        commandExecutor.ExecuteNonQuery("DELETE FROM [Executions].[ScriptOutputFilterState]");
        commandExecutor.ExecuteNonQuery("DELETE FROM [Executions].[AcquisitionTaskPlanExecution]");
        commandExecutor.ExecuteNonQuery("DELETE FROM [Executions].[CalamariExecution]");
        commandExecutor.ExecuteNonQuery("DELETE FROM [Executions].[StepExecutionBase]");
        commandExecutor.ExecuteNonQuery("DELETE FROM [Executions].[ProcessStepExecution]");
        commandExecutor.ExecuteNonQuery("DELETE FROM [Executions].[MachineExecutionParallelSlot]");
        commandExecutor.ExecuteNonQuery("DELETE FROM [Executions].[PlannedExecution<MachineExecution>]");
        commandExecutor.ExecuteNonQuery("DELETE FROM [Executions].[ActionExecutionBase]");
        commandExecutor.ExecuteNonQuery("DELETE FROM [Executions].[KnownExecutionError]");
        commandExecutor.ExecuteNonQuery("DELETE FROM [Executions].[ParallelMachineExecution]");
        commandExecutor.ExecuteNonQuery("DELETE FROM [Executions].[ProcessExecutions]");
        commandExecutor.ExecuteNonQuery("DELETE FROM [Executions].[MachineExecution]");
        // Only tasks on the 'V2Resilient' pipeline in Executing, Cancelling, Queued or New become
        // Canceled. A task in any other state, or on any other pipeline, keeps its state.
        commandExecutor.ExecuteNonQuery(
            @"UPDATE s 
SET s.State = 'Canceled'
FROM dbo.ServerTask s
WHERE s.State IN ('Executing', 'Cancelling', 'Queued', 'New') AND s.ExecutionPipeline = 'V2Resilient'
");

        // Removes every row from the five NSB tables, the .Delayed ones included, so nothing
        // queued before the upgrade is delivered after it.
        commandExecutor.ExecuteNonQuery("delete from [NSB].[ExecutionsEndpoint]");
        commandExecutor.ExecuteNonQuery("delete from [NSB].[ExecutionsEndpoint.Delayed]");
        commandExecutor.ExecuteNonQuery("delete from [NSB].[CoreEndpoint]");
        commandExecutor.ExecuteNonQuery("delete from [NSB].[CoreEndpoint.Delayed]");
        commandExecutor.ExecuteNonQuery("delete from [NSB].[SubscriptionRouting]");

        // These two foreign keys and the one on CalamariExecution below must go before
        // PK_ActionExecutionBase can be dropped. SQL Server refuses to drop a primary key that a
        // foreign key still references. The MachineExecution link is re-created at the end under
        // the new table name. The ErrorId link is replaced by one to the transient-error-detection
        // table.
        commandExecutor.ExecuteNonQuery(
            """
            ALTER TABLE [Executions].[ActionExecutionBase] DROP CONSTRAINT [FK_ActionExecutionBase_KnownExecutionError_ErrorId];

            """);
        commandExecutor.ExecuteNonQuery(
            """
            ALTER TABLE [Executions].[ActionExecutionBase] DROP CONSTRAINT [FK_ActionExecutionBase_MachineExecution_MachineExecutionId];

            """);

        // This key references PK_ActionExecutionBase, so it must be dropped before that primary
        // key.
        commandExecutor.ExecuteNonQuery(
            """
            ALTER TABLE [Executions].[CalamariExecution] DROP CONSTRAINT [FK_CalamariExecution_ActionExecutionBase_ActionExecutionId];

            """);

        // The index must go because ActionExecutionId is later widened to nvarchar(max), which
        // cannot be an index key column.
        commandExecutor.ExecuteNonQuery(
            """
            DROP INDEX [IX_CalamariExecution_ActionExecutionId] ON [Executions].[CalamariExecution];

            """);

        // Dropped here and re-created as PK_ActionExecution after the rename, so the key's name
        // follows the new table name.
        commandExecutor.ExecuteNonQuery(
            """
            ALTER TABLE [Executions].[ActionExecutionBase] DROP CONSTRAINT [PK_ActionExecutionBase];

            """);

        // SQL Server will not drop a column while a default constraint is bound to it. The
        // constraint's name is therefore read from sys.default_constraints and dropped through
        // dynamic SQL first. If the column has no default, @var0 stays NULL, the IF skips, and
        // only the column drop runs. This block and the five after it remove DeploymentTargetId,
        // Discriminator, ExecuteOnDeploymentTarget, InContextTargetName,
        // PlanForRetentionPolicyPlanning and TransientErrorDetected.
        commandExecutor.ExecuteNonQuery(
            """
            DECLARE @var0 sysname;
            SELECT @var0 = [d].[name]
            FROM [sys].[default_constraints] [d]
            INNER JOIN [sys].[columns] [c] ON [d].[parent_column_id] = [c].[column_id] AND [d].[parent_object_id] = [c].[object_id]
            WHERE ([d].[parent_object_id] = OBJECT_ID(N'[Executions].[ActionExecutionBase]') AND [c].[name] = N'DeploymentTargetId');
            IF @var0 IS NOT NULL EXEC(N'ALTER TABLE [Executions].[ActionExecutionBase] DROP CONSTRAINT [' + @var0 + '];');
            ALTER TABLE [Executions].[ActionExecutionBase] DROP COLUMN [DeploymentTargetId];

            """);

        // With Discriminator gone, rows in this table no longer carry a type tag; the new Base*
        // tables below each have their own Discriminator column.
        commandExecutor.ExecuteNonQuery(
            """
            DECLARE @var1 sysname;
            SELECT @var1 = [d].[name]
            FROM [sys].[default_constraints] [d]
            INNER JOIN [sys].[columns] [c] ON [d].[parent_column_id] = [c].[column_id] AND [d].[parent_object_id] = [c].[object_id]
            WHERE ([d].[parent_object_id] = OBJECT_ID(N'[Executions].[ActionExecutionBase]') AND [c].[name] = N'Discriminator');
            IF @var1 IS NOT NULL EXEC(N'ALTER TABLE [Executions].[ActionExecutionBase] DROP CONSTRAINT [' + @var1 + '];');
            ALTER TABLE [Executions].[ActionExecutionBase] DROP COLUMN [Discriminator];

            """);

        commandExecutor.ExecuteNonQuery(
            """
            DECLARE @var2 sysname;
            SELECT @var2 = [d].[name]
            FROM [sys].[default_constraints] [d]
            INNER JOIN [sys].[columns] [c] ON [d].[parent_column_id] = [c].[column_id] AND [d].[parent_object_id] = [c].[object_id]
            WHERE ([d].[parent_object_id] = OBJECT_ID(N'[Executions].[ActionExecutionBase]') AND [c].[name] = N'ExecuteOnDeploymentTarget');
            IF @var2 IS NOT NULL EXEC(N'ALTER TABLE [Executions].[ActionExecutionBase] DROP CONSTRAINT [' + @var2 + '];');
            ALTER TABLE [Executions].[ActionExecutionBase] DROP COLUMN [ExecuteOnDeploymentTarget];

            """);

        commandExecutor.ExecuteNonQuery(
            """
            DECLARE @var3 sysname;
            SELECT @var3 = [d].[name]
            FROM [sys].[default_constraints] [d]
            INNER JOIN [sys].[columns] [c] ON [d].[parent_column_id] = [c].[column_id] AND [d].[parent_object_id] = [c].[object_id]
            WHERE ([d].[parent_object_id] = OBJECT_ID(N'[Executions].[ActionExecutionBase]') AND [c].[name] = N'InContextTargetName');
            IF @var3 IS NOT NULL EXEC(N'ALTER TABLE [Executions].[ActionExecutionBase] DROP CONSTRAINT [' + @var3 + '];');
            ALTER TABLE [Executions].[ActionExecutionBase] DROP COLUMN [InContextTargetName];

            """);

        commandExecutor.ExecuteNonQuery(
            """
            DECLARE @var4 sysname;
            SELECT @var4 = [d].[name]
            FROM [sys].[default_constraints] [d]
            INNER JOIN [sys].[columns] [c] ON [d].[parent_column_id] = [c].[column_id] AND [d].[parent_object_id] = [c].[object_id]
            WHERE ([d].[parent_object_id] = OBJECT_ID(N'[Executions].[ActionExecutionBase]') AND [c].[name] = N'PlanForRetentionPolicyPlanning');
            IF @var4 IS NOT NULL EXEC(N'ALTER TABLE [Executions].[ActionExecutionBase] DROP CONSTRAINT [' + @var4 + '];');
            ALTER TABLE [Executions].[ActionExecutionBase] DROP COLUMN [PlanForRetentionPolicyPlanning];

            """);

        commandExecutor.ExecuteNonQuery(
            """
            DECLARE @var5 sysname;
            SELECT @var5 = [d].[name]
            FROM [sys].[default_constraints] [d]
            INNER JOIN [sys].[columns] [c] ON [d].[parent_column_id] = [c].[column_id] AND [d].[parent_object_id] = [c].[object_id]
            WHERE ([d].[parent_object_id] = OBJECT_ID(N'[Executions].[ActionExecutionBase]') AND [c].[name] = N'TransientErrorDetected');
            IF @var5 IS NOT NULL EXEC(N'ALTER TABLE [Executions].[ActionExecutionBase] DROP CONSTRAINT [' + @var5 + '];');
            ALTER TABLE [Executions].[ActionExecutionBase] DROP COLUMN [TransientErrorDetected];

            """);
        // After this rename every statement must say [ActionExecution]. sp_rename takes only the
        // bare new name, and the table stays in the Executions schema. Its indexes keep their old
        // names until they are renamed below.
        commandExecutor.ExecuteNonQuery(
            """
            EXEC sp_rename N'[Executions].[ActionExecutionBase]', N'ActionExecution';

            """);
        // A column rename keeps the column's type and nullability. Because the table was emptied,
        // no values carry over under the new names.
        commandExecutor.ExecuteNonQuery(
            """
            EXEC sp_rename N'[Executions].[ActionExecution].[WorkerLeasingExecution]', N'TaskLogForActionAndTargetCorrelationId', N'COLUMN';

            """);
        commandExecutor.ExecuteNonQuery(
            """
            EXEC sp_rename N'[Executions].[ActionExecution].[LogCorrelationId]', N'DeploymentTargetOnBehalfOf', N'COLUMN';

            """);
        // ErrorId becomes TransientErrorDetectionExecutionId. The foreign key added last targets a
        // uniqueidentifier Id, so this column must already have a matching type.
        commandExecutor.ExecuteNonQuery(
            """
            EXEC sp_rename N'[Executions].[ActionExecution].[ErrorId]', N'TransientErrorDetectionExecutionId', N'COLUMN';

            """);
        // Index renames need the N'INDEX' type and a path through the already-renamed table; the
        // old table name would no longer resolve.
        commandExecutor.ExecuteNonQuery(
            """
            EXEC sp_rename N'[Executions].[ActionExecution].[IX_ActionExecutionBase_MachineExecutionId]', N'IX_ActionExecution_MachineExecutionId', N'INDEX';

            """);
        commandExecutor.ExecuteNonQuery(
            """
            EXEC sp_rename N'[Executions].[ActionExecution].[IX_ActionExecutionBase_ErrorId]', N'IX_ActionExecution_TransientErrorDetectionExecutionId', N'INDEX';

            """);
        // SQL Server fills rowversion itself on insert and on every update, so NOT NULL needs no
        // default. A table may have only one rowversion column, so each table gets DataVersion
        // once.
        commandExecutor.ExecuteNonQuery(
            """
            ALTER TABLE [Executions].[ProcessStepExecution] ADD [DataVersion] rowversion NOT NULL;

            """);
        commandExecutor.ExecuteNonQuery(
            """
            ALTER TABLE [Executions].[PlannedExecution<MachineExecution>] ADD [DataVersion] rowversion NOT NULL;

            """);
        commandExecutor.ExecuteNonQuery(
            """
            ALTER TABLE [Executions].[ParallelMachineExecution] ADD [DataVersion] rowversion NOT NULL;

            """);
        commandExecutor.ExecuteNonQuery(
            """
            ALTER TABLE [Executions].[MachineExecutionParallelSlot] ADD [DataVersion] rowversion NOT NULL;

            """);
        commandExecutor.ExecuteNonQuery(
            """
            ALTER TABLE [Executions].[MachineExecution] ADD [DataVersion] rowversion NOT NULL;

            """);
        // Makes CalamariExecution.ActionExecutionId a nullable nvarchar(max). This is why its
        // index and its foreign key to ActionExecutionBase were removed earlier. Any default on
        // the column is dropped first, using the same lookup as above.
        commandExecutor.ExecuteNonQuery(
            """
            DECLARE @var6 sysname;
            SELECT @var6 = [d].[name]
            FROM [sys].[default_constraints] [d]
            INNER JOIN [sys].[columns] [c] ON [d].[parent_column_id] = [c].[column_id] AND [d].[parent_object_id] = [c].[object_id]
            WHERE ([d].[parent_object_id] = OBJECT_ID(N'[Executions].[CalamariExecution]') AND [c].[name] = N'ActionExecutionId');
            IF @var6 IS NOT NULL EXEC(N'ALTER TABLE [Executions].[CalamariExecution] DROP CONSTRAINT [' + @var6 + '];');
            ALTER TABLE [Executions].[CalamariExecution] ALTER COLUMN [ActionExecutionId] nvarchar(max) NULL;

            """);
        // Any NULLs are set to '' before the ALTER to NOT NULL, since the ALTER fails while a NULL
        // remains. With the table emptied, this UPDATE affects 0 rows. A row inserted later
        // without a PlannedActionId gets '' from DF_ActionExecution_PlannedActionId.
        commandExecutor.ExecuteNonQuery(
            """
            DECLARE @var7 sysname;
            SELECT @var7 = [d].[name]
            FROM [sys].[default_constraints] [d]
            INNER JOIN [sys].[columns] [c] ON [d].[parent_column_id] = [c].[column_id] AND [d].[parent_object_id] = [c].[object_id]
            WHERE ([d].[parent_object_id] = OBJECT_ID(N'[Executions].[ActionExecution]') AND [c].[name] = N'PlannedActionId');
            IF @var7 IS NOT NULL EXEC(N'ALTER TABLE [Executions].[ActionExecution] DROP CONSTRAINT [' + @var7 + '];');
            UPDATE [Executions].[ActionExecution] SET [PlannedActionId] = N'' WHERE [PlannedActionId] IS NULL;
            ALTER TABLE [Executions].[ActionExecution] ALTER COLUMN [PlannedActionId] nvarchar(max) NOT NULL;
            ALTER TABLE [Executions].[ActionExecution] ADD CONSTRAINT DF_ActionExecution_PlannedActionId DEFAULT N'' FOR [PlannedActionId];

            """);
        commandExecutor.ExecuteNonQuery(
            """
            ALTER TABLE [Executions].[ActionExecution] ADD [DataVersion] rowversion NOT NULL;

            """);
        // A NOT NULL column on an existing table needs a default. CAST(0 AS bit) fills any rows
        // with false and does the same for later inserts that omit the column.
        commandExecutor.ExecuteNonQuery(
            """
            ALTER TABLE [Executions].[ActionExecution] ADD [UseDeploymentTargetOnBehalfOf] bit NOT NULL CONSTRAINT DF_ActionExecution_UseDeploymentTargetOnBehalfOf DEFAULT CAST(0 AS bit);

            """);
        // Needs every Id to be non-null and unique. That holds because the table was emptied and
        // Id was part of the old primary key.
        commandExecutor.ExecuteNonQuery(
            """
            ALTER TABLE [Executions].[ActionExecution] ADD CONSTRAINT [PK_ActionExecution] PRIMARY KEY ([Id]);

            """);
        // The new tables are created so that each referenced table exists before the one pointing
        // at it. The chain runs executor, interruption, leasing and releasing, then dispatcher,
        // then guidance, then transient-error detection. CalamariExecutionId is nvarchar(450): at
        // 2 bytes per character that is 900 bytes, which fits SQL Server's index key limit for the
        // foreign-key index.
        commandExecutor.ExecuteNonQuery(
            """
            CREATE TABLE [Executions].[BaseActionExecutorExecution] (
                [Id] uniqueidentifier NOT NULL,
                [DataVersion] rowversion NOT NULL,
                [Discriminator] nvarchar(34) NOT NULL,
                [CalamariExecutionId] nvarchar(450) NULL,
                [IsCompleted] bit NOT NULL,
                CONSTRAINT [PK_BaseActionExecutorExecution] PRIMARY KEY ([Id]),
                CONSTRAINT [FK_BaseActionExecutorExecution_CalamariExecution_CalamariExecutionId] FOREIGN KEY ([CalamariExecutionId]) REFERENCES [Executions].[CalamariExecution] ([Id])
            );

            """);
        // ON DELETE CASCADE means deleting a KnownExecutionError also deletes its interruption
        // rows. The other foreign keys in this script have no cascade, so deleting a referenced
        // row fails while references remain.
        commandExecutor.ExecuteNonQuery(
            """
            CREATE TABLE [Executions].[BaseInterruptionExecution] (
                [Id] uniqueidentifier NOT NULL,
                [ExecutionErrorId] uniqueidentifier NOT NULL,
                [IsInterruptionOutcomeRetryExecution] bit NOT NULL,
                [DataVersion] rowversion NOT NULL,
                [Discriminator] nvarchar(55) NOT NULL,
                [IsCompleted] bit NOT NULL,
                CONSTRAINT [PK_BaseInterruptionExecution] PRIMARY KEY ([Id]),
                CONSTRAINT [FK_BaseInterruptionExecution_KnownExecutionError_ExecutionErrorId] FOREIGN KEY ([ExecutionErrorId]) REFERENCES [Executions].[KnownExecutionError] ([Id]) ON DELETE CASCADE
            );

            """);
        // This table and the releasing table hold no foreign keys of their own; only
        // BaseDispatcherExecution points at them.
        commandExecutor.ExecuteNonQuery(
            """
            CREATE TABLE [Executions].[BaseWorkerLeasingExecution] (
                [Id] uniqueidentifier NOT NULL,
                [IsUsingPackageWorker] bit NOT NULL,
                [DataVersion] rowversion NOT NULL,
                [Discriminator] nvarchar(34) NOT NULL,
                [WorkerLeasedDetails_WorkerId] nvarchar(max) NULL,
                [WorkerLeasedDetails_WorkerTaskLeaseId] nvarchar(max) NULL,
                [WorkerLeasedDetails_WorkerTaskLeaseName] nvarchar(max) NULL,
                [Worker] nvarchar(max) NULL,
                [IsCompleted] bit NOT NULL,
                CONSTRAINT [PK_BaseWorkerLeasingExecution] PRIMARY KEY ([Id])
            );

            """);
        commandExecutor.ExecuteNonQuery(
            """
            CREATE TABLE [Executions].[BaseWorkerReleasingExecution] (
                [Id] uniqueidentifier NOT NULL,
                [DataVersion] rowversion NOT NULL,
                [Discriminator] nvarchar(34) NOT NULL,
                [WorkerLeasedDetails_WorkerId] nvarchar(max) NULL,
                [WorkerLeasedDetails_WorkerTaskLeaseId] nvarchar(max) NULL,
                [WorkerLeasedDetails_WorkerTaskLeaseName] nvarchar(max) NULL,
                [IsCompleted] bit NOT NULL,
                CONSTRAINT [PK_BaseWorkerReleasingExecution] PRIMARY KEY ([Id])
            );

            """);
        // All four link columns are nullable, so a dispatcher row can exist without an executor,
        // leasing, releasing or error row.
        commandExecutor.ExecuteNonQuery(
            """
            CREATE TABLE [Executions].[BaseDispatcherExecution] (
                [Id] uniqueidentifier NOT NULL,
                [DataVersion] rowversion NOT NULL,
                [Discriminator] nvarchar(55) NOT NULL,
                [IsExecutingOnDeploymentTarget] bit NULL,
                [RequiresRetentionPolicyPlanning] bit NULL,
                [ActionExecutorExecutionId] uniqueidentifier NULL,
                [WorkerLeasingExecutionId] uniqueidentifier NULL,
                [WorkerReleasingExecutionId] uniqueidentifier NULL,
                [ErrorDetectedId] uniqueidentifier NULL,
                [IsCompleted] bit NOT NULL,
                CONSTRAINT [PK_BaseDispatcherExecution] PRIMARY KEY ([Id]),
                CONSTRAINT [FK_BaseDispatcherExecution_BaseActionExecutorExecution_ActionExecutorExecutionId] FOREIGN KEY ([ActionExecutorExecutionId]) REFERENCES [Executions].[BaseActionExecutorExecution] ([Id]),
                CONSTRAINT [FK_BaseDispatcherExecution_BaseWorkerLeasingExecution_WorkerLeasingExecutionId] FOREIGN KEY ([WorkerLeasingExecutionId]) REFERENCES [Executions].[BaseWorkerLeasingExecution] ([Id]),
                CONSTRAINT [FK_BaseDispatcherExecution_BaseWorkerReleasingExecution_WorkerReleasingExecutionId] FOREIGN KEY ([WorkerReleasingExecutionId]) REFERENCES [Executions].[BaseWorkerReleasingExecution] ([Id]),
                CONSTRAINT [FK_BaseDispatcherExecution_KnownExecutionError_ErrorDetectedId] FOREIGN KEY ([ErrorDetectedId]) REFERENCES [Executions].[KnownExecutionError] ([Id])
            );

            """);
        // ActionName, ServerTaskId, TaskLogCorrelationId, RelatedDocumentIds and RetryCount are
        // NOT NULL with no default, so every insert must supply them.
        commandExecutor.ExecuteNonQuery(
            """
            CREATE TABLE [Executions].[GuidanceForActionDispatcherExecution] (
                [Id] uniqueidentifier NOT NULL,
                [IsCompleted] bit NOT NULL,
                [ActionName] nvarchar(max) NOT NULL,
                [ActionIsRequiredToRun] bit NOT NULL,
                [ExecutionId] uniqueidentifier NULL,
                [IsGuidanceEnabled] bit NOT NULL,
                [ServerTaskId] nvarchar(max) NOT NULL,
                [TaskLogCorrelationId] nvarchar(max) NOT NULL,
                [RelatedDocumentIds] nvarchar(max) NOT NULL,
                [InterruptionExecutionId] uniqueidentifier NULL,
                [RetryCount] int NOT NULL,
                [DataVersion] rowversion NOT NULL,
                CONSTRAINT [PK_GuidanceForActionDispatcherExecution] PRIMARY KEY ([Id]),
                CONSTRAINT [FK_GuidanceForActionDispatcherExecution_BaseDispatcherExecution_ExecutionId] FOREIGN KEY ([ExecutionId]) REFERENCES [Executions].[BaseDispatcherExecution] ([Id]),
                CONSTRAINT [FK_GuidanceForActionDispatcherExecution_BaseInterruptionExecution_InterruptionExecutionId] FOREIGN KEY ([InterruptionExecutionId]) REFERENCES [Executions].[BaseInterruptionExecution] ([Id])
            );

            """);
        // ActionExecution is given a foreign key to this table at the end. That links an action's
        // execution through guidance to its dispatcher.
        commandExecutor.ExecuteNonQuery(
            """
            CREATE TABLE [Executions].[TransientErrorDetectionForActionDispatcherExecution] (
                [Id] uniqueidentifier NOT NULL,
                [IsCompleted] bit NOT NULL,
                [ExecutionId] uniqueidentifier NULL,
                [DataVersion] rowversion NOT NULL,
                CONSTRAINT [PK_TransientErrorDetectionForActionDispatcherExecution] PRIMARY KEY ([Id]),
                CONSTRAINT [FK_TransientErrorDetectionForActionDispatcherExecution_GuidanceForActionDispatcherExecution_ExecutionId] FOREIGN KEY ([ExecutionId]) REFERENCES [Executions].[GuidanceForActionDispatcherExecution] ([Id])
            );

            """);
        // SQL Server does not index foreign-key columns on its own, so each new foreign-key column
        // gets an index here.
        commandExecutor.ExecuteNonQuery(
            """
            CREATE INDEX [IX_BaseActionExecutorExecution_CalamariExecutionId] ON [Executions].[BaseActionExecutorExecution] ([CalamariExecutionId]);

            """);
        commandExecutor.ExecuteNonQuery(
            """
            CREATE INDEX [IX_BaseDispatcherExecution_ActionExecutorExecutionId] ON [Executions].[BaseDispatcherExecution] ([ActionExecutorExecutionId]);

            """);
        commandExecutor.ExecuteNonQuery(
            """
            CREATE INDEX [IX_BaseDispatcherExecution_ErrorDetectedId] ON [Executions].[BaseDispatcherExecution] ([ErrorDetectedId]);

            """);
        commandExecutor.ExecuteNonQuery(
            """
            CREATE INDEX [IX_BaseDispatcherExecution_WorkerLeasingExecutionId] ON [Executions].[BaseDispatcherExecution] ([WorkerLeasingExecutionId]);

            """);
        commandExecutor.ExecuteNonQuery(
            """
            CREATE INDEX [IX_BaseDispatcherExecution_WorkerReleasingExecutionId] ON [Executions].[BaseDispatcherExecution] ([WorkerReleasingExecutionId]);

            """);
        commandExecutor.ExecuteNonQuery(
            """
            CREATE INDEX [IX_BaseInterruptionExecution_ExecutionErrorId] ON [Executions].[BaseInterruptionExecution] ([ExecutionErrorId]);

            """);
        commandExecutor.ExecuteNonQuery(
            """
            CREATE INDEX [IX_GuidanceForActionDispatcherExecution_ExecutionId] ON [Executions].[GuidanceForActionDispatcherExecution] ([ExecutionId]);

            """);
        commandExecutor.ExecuteNonQuery(
            """
            CREATE INDEX [IX_GuidanceForActionDispatcherExecution_InterruptionExecutionId] ON [Executions].[GuidanceForActionDispatcherExecution] ([InterruptionExecutionId]);

            """);
        commandExecutor.ExecuteNonQuery(
            """
            CREATE INDEX [IX_TransientErrorDetectionForActionDispatcherExecution_ExecutionId] ON [Executions].[TransientErrorDetectionForActionDispatcherExecution] ([ExecutionId]);

            """);
        // Restores the MachineExecution link dropped earlier, now named after ActionExecution; it
        // must run after the rename.
        commandExecutor.ExecuteNonQuery(
            """
            ALTER TABLE [Executions].[ActionExecution] ADD CONSTRAINT [FK_ActionExecution_MachineExecution_MachineExecutionId] FOREIGN KEY ([MachineExecutionId]) REFERENCES [Executions].[MachineExecution] ([Id]);

            """);
        // Runs last because it needs TransientErrorDetectionForActionDispatcherExecution to exist
        // and ErrorId to have been renamed.
        commandExecutor.ExecuteNonQuery(
            """
            ALTER TABLE [Executions].[ActionExecution] ADD CONSTRAINT [FK_ActionExecution_TransientErrorDetectionForActionDispatcherExecution_TransientErrorDetectionExecutionId] FOREIGN KEY ([TransientErrorDetectionExecutionId]) REFERENCES [Executions].[TransientErrorDetectionForActionDispatcherExecution] ([Id]);

            """);
    }
}
