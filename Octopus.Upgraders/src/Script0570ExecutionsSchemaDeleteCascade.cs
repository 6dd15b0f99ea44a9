/*
 * Reshapes the Executions schema so that child tables point at their owning process or step
 * execution through foreign keys, many of them with ON DELETE CASCADE, and leaves export sets
 * untouched. UpgradeSql first marks V2Resilient server tasks that are still in progress as
 * Canceled. It then empties the NSB and Executions tables, so each later schema change runs
 * against tables just cleared. Next it drops the foreign keys and indexes in the way, removes
 * three reference columns, and adds or retypes others. Finally it indexes the new columns and
 * re-adds the foreign keys with their delete rules. Each block depends on the ones before it, so
 * the order of the statements matters.
 */
#pragma warning disable CA1707 // Identifiers should not contain underscores

using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;

namespace Octopus.Upgraders.UpgradeScripts
{
    /// <summary>
    /// Upgrade step that changes only the database: its export-set hook does nothing and all of its
    /// work is in UpgradeSql.
    /// </summary>
    public class Script0570ExecutionsSchemaDeleteCascade : UpgradeScript
    {
        /// <summary>
        /// Left empty, so an export set passes through this step unchanged and the whole migration
        /// happens in the SQL below.
        /// </summary>
        public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
        {
            // no change
        }

        /// <summary>
        /// Sends each statement on its own through ExecuteNonQuery, in a fixed order: cancel tasks,
        /// delete rows, drop foreign keys and indexes, reshape columns, create indexes, create
        /// foreign keys. Later blocks rely on earlier ones. SQL Server will not drop or retype a
        /// column while a key, index or default still uses it. A foreign key added over existing
        /// rows is checked against them, so the keys come last, after the tables have been emptied.
        /// </summary>
        public override void UpgradeSql(IDbCommandExecutor commandExecutor, DbUp.Engine.Output.IUpgradeLog log)
        {
            // Marks server tasks of the V2Resilient pipeline as Canceled when they are New,
            // Queued, Executing or Cancelling. Tasks in any other state, and tasks of any other
            // pipeline, are left as they are. Because this runs first, none of these tasks is
            // still shown in an active state once the execution rows are deleted below.
            commandExecutor.ExecuteNonQuery(@"UPDATE s 
SET s.State = 'Canceled'
FROM dbo.ServerTask s
WHERE s.State IN ('Executing', 'Cancelling', 'Queued', 'New') AND s.ExecutionPipeline = 'V2Resilient'
");

            // delete data in all tables that we are about to change or remove
            commandExecutor.ExecuteNonQuery("DELETE FROM [NSB].[ExecutionsEndpoint]");
            // Each NSB table is emptied together with its .Delayed counterpart. No NSB table is
            // altered later in this method, so these tables are only cleared, not reshaped.
            commandExecutor.ExecuteNonQuery("DELETE FROM [NSB].[ExecutionsEndpoint.Delayed]");
            commandExecutor.ExecuteNonQuery("DELETE FROM [NSB].[CoreEndpoint]");
            commandExecutor.ExecuteNonQuery("DELETE FROM [NSB].[CoreEndpoint.Delayed]");
            commandExecutor.ExecuteNonQuery("DELETE FROM [NSB].[AtMostOnceExecutionsEndpoint]");
            commandExecutor.ExecuteNonQuery("DELETE FROM [NSB].[AtMostOnceExecutionsEndpoint.Delayed]");
            commandExecutor.ExecuteNonQuery("DELETE FROM [NSB].[LowDbUsageExecutionsEndpoint]");
            commandExecutor.ExecuteNonQuery("DELETE FROM [NSB].[LowDbUsageExecutionsEndpoint.Delayed]");
            commandExecutor.ExecuteNonQuery("DELETE FROM [NSB].[SubscriptionRouting]");
            commandExecutor.ExecuteNonQuery("DELETE FROM [NSB].[ExecutionsEndpoint_ProcessExecutionSaga]");
            // The Executions tables are emptied while the old foreign keys are still in force.
            // Each table therefore has to be cleared after every table that still references it:
            // TaskLogState goes before ProcessExecutions, and ServiceMessageProperty goes before
            // ServiceMessage. Moving a DELETE above one of its referencing tables lets SQL Server
            // reject the statement with a reference-constraint error, which stops the upgrade at
            // that point.
            commandExecutor.ExecuteNonQuery("DELETE FROM [Executions].[TaskLogState]");
            commandExecutor.ExecuteNonQuery("DELETE FROM [Executions].[StepsExecutionParallelSlot]");
            commandExecutor.ExecuteNonQuery("DELETE FROM [Executions].[ServiceMessageProperty]");
            commandExecutor.ExecuteNonQuery("DELETE FROM [Executions].[MachineRetentionExecution]");
            commandExecutor.ExecuteNonQuery("DELETE FROM [Executions].[MachineExecutionParallelSlot]");
            commandExecutor.ExecuteNonQuery("DELETE FROM [Executions].[DeferredActionArgs<WriteEventArgs>]");
            // ActionExecution is cleared ahead of MachineExecution and
            // TransientErrorDetectionForActionDispatcherExecution, the two tables its old keys
            // point at, so neither of those deletes is blocked by it.
            commandExecutor.ExecuteNonQuery("DELETE FROM [Executions].[ActionExecution]");
            commandExecutor.ExecuteNonQuery("DELETE FROM [Executions].[AcquisitionTaskPlanExecution]");
            commandExecutor.ExecuteNonQuery("DELETE FROM [Executions].[WriteEventArgs]");
            commandExecutor.ExecuteNonQuery("DELETE FROM [Executions].[TransientErrorDetectionForMachineRetentionExecution]");
            commandExecutor.ExecuteNonQuery("DELETE FROM [Executions].[TransientErrorDetectionForActionDispatcherExecution]");
            commandExecutor.ExecuteNonQuery("DELETE FROM [Executions].[ServiceMessage]");
            commandExecutor.ExecuteNonQuery("DELETE FROM [Executions].[SensitiveValueMaskerState<WriteEventArgs>]");
            // Under the old keys ProcessExecutions references CurrentlyExecutingStepsExecution, so
            // it must be cleared before that table, which is the last one in the list.
            // TaskLogState, which references it, was already cleared above.
            commandExecutor.ExecuteNonQuery("DELETE FROM [Executions].[ProcessExecutions]");
            commandExecutor.ExecuteNonQuery("DELETE FROM [Executions].[PlannedExecution<StepExecutionBase>]");
            commandExecutor.ExecuteNonQuery("DELETE FROM [Executions].[PlannedExecution<MachineExecution>]");
            // AcquisitionTaskPlanExecution, MachineRetentionExecution and
            // PlannedExecution<StepExecutionBase> all reference StepExecutionBase under the old
            // keys, and all of them are cleared above. The tables StepExecutionBase points at,
            // KnownExecutionError and ParallelMachineExecution, are cleared further down.
            commandExecutor.ExecuteNonQuery("DELETE FROM [Executions].[StepExecutionBase]");
            commandExecutor.ExecuteNonQuery("DELETE FROM [Executions].[SensitiveDataMaskState<WriteEventArgs>]");
            commandExecutor.ExecuteNonQuery("DELETE FROM [Executions].[ScriptExecution]");
            commandExecutor.ExecuteNonQuery("DELETE FROM [Executions].[MachineExecution]");
            commandExecutor.ExecuteNonQuery("DELETE FROM [Executions].[GuidanceForMachineRetentionExecution]");
            commandExecutor.ExecuteNonQuery("DELETE FROM [Executions].[GuidanceForActionDispatcherExecution]");
            commandExecutor.ExecuteNonQuery("DELETE FROM [Executions].[ScriptOutputFilterState]");
            commandExecutor.ExecuteNonQuery("DELETE FROM [Executions].[RetentionPolicyExecution]");
            // GuidanceForActionDispatcherExecution points at BaseDispatcherExecution and is
            // cleared just above it. The five tables BaseDispatcherExecution itself points at,
            // ServerActionHandlerExecution, the two worker tables,
            // GuidanceForNewActionDispatcherExecution and KnownExecutionError, are all cleared
            // after it.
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
            // KnownExecutionError comes this late because StepExecutionBase, ScriptExecution,
            // CalamariExecution and BaseDispatcherExecution all reference it and must be empty
            // first. It still has to go before ParallelMachineExecution and
            // CurrentlyExecutingStepsExecution, which its own old keys point at.
            commandExecutor.ExecuteNonQuery("DELETE FROM [Executions].[KnownExecutionError]");
            commandExecutor.ExecuteNonQuery("DELETE FROM [Executions].[ParallelMachineExecution]");
            // This table is the last one cleared because, under the old keys, ProcessExecutions,
            // KnownExecutionError, PlannedExecution<StepExecutionBase> and
            // StepsExecutionParallelSlot all point at it.
            commandExecutor.ExecuteNonQuery("DELETE FROM [Executions].[CurrentlyExecutingStepsExecution]");

            // drop existing constraints
            commandExecutor.ExecuteNonQuery("ALTER TABLE [Executions].[AcquisitionTaskPlanExecution] DROP CONSTRAINT [FK_AcquisitionTaskPlanExecution_StepExecutionBase_PackageAcquisitionExecutionId];");
            // Constraints are dropped by exact name and without an existence check, so each one
            // must be present or the statement fails. All but three of these keys are re-created
            // at the end with explicit ON DELETE rules. The three that are not come back are the
            // KnownExecutionError keys to CurrentlyExecutingStepsExecution and
            // ParallelMachineExecution, and the ProcessExecutions key to
            // CurrentlyExecutingStepsExecution, whose columns are removed below.
            commandExecutor.ExecuteNonQuery("ALTER TABLE [Executions].[ActionExecution] DROP CONSTRAINT [FK_ActionExecution_MachineExecution_MachineExecutionId];");
            commandExecutor.ExecuteNonQuery("ALTER TABLE [Executions].[ActionExecution] DROP CONSTRAINT [FK_ActionExecution_TransientErrorDetectionForActionDispatcherExecution_TransientErrorDetectionExecutionId];");
            commandExecutor.ExecuteNonQuery("ALTER TABLE [Executions].[ActionExecutorExecution] DROP CONSTRAINT [FK_ActionExecutorExecution_BaseCalamariCommandExecution_CalamariCommandExecutionId];");
            commandExecutor.ExecuteNonQuery("ALTER TABLE [Executions].[ActionRetryExecution] DROP CONSTRAINT [FK_ActionRetryExecution_ActionExecutorExecution_ActionExecutorExecutionId];");
            commandExecutor.ExecuteNonQuery("ALTER TABLE [Executions].[ActionRetryExecution] DROP CONSTRAINT [FK_ActionRetryExecution_BaseDelayExecution_DelayExecutionId];");
            commandExecutor.ExecuteNonQuery("ALTER TABLE [Executions].[BaseCalamariCommandExecution] DROP CONSTRAINT [FK_BaseCalamariCommandExecution_CalamariExecution_CalamariExecutionId];");
            commandExecutor.ExecuteNonQuery("ALTER TABLE [Executions].[BaseDispatcherExecution] DROP CONSTRAINT [FK_BaseDispatcherExecution_BaseWorkerLeasingExecution_WorkerLeasingExecutionId];");
            commandExecutor.ExecuteNonQuery("ALTER TABLE [Executions].[BaseDispatcherExecution] DROP CONSTRAINT [FK_BaseDispatcherExecution_BaseWorkerReleasingExecution_WorkerReleasingExecutionId];");
            commandExecutor.ExecuteNonQuery("ALTER TABLE [Executions].[BaseDispatcherExecution] DROP CONSTRAINT [FK_BaseDispatcherExecution_GuidanceForNewActionDispatcherExecution_GuidanceForNewActionDispatcherExecutionId];");
            commandExecutor.ExecuteNonQuery("ALTER TABLE [Executions].[BaseDispatcherExecution] DROP CONSTRAINT [FK_BaseDispatcherExecution_KnownExecutionError_ErrorDetectedId];");
            commandExecutor.ExecuteNonQuery("ALTER TABLE [Executions].[BaseDispatcherExecution] DROP CONSTRAINT [FK_BaseDispatcherExecution_ServerActionHandlerExecution_ServerActionHandlerExecutionId];");
            commandExecutor.ExecuteNonQuery("ALTER TABLE [Executions].[CalamariExecution] DROP CONSTRAINT [FK_CalamariExecution_KnownExecutionError_ErrorId];");
            commandExecutor.ExecuteNonQuery("ALTER TABLE [Executions].[DeferredActionArgs<WriteEventArgs>] DROP CONSTRAINT [FK_DeferredActionArgs<WriteEventArgs>_SensitiveDataMaskState<WriteEventArgs>_SensitiveDataMaskState<WriteEventArgs>Id];");
            commandExecutor.ExecuteNonQuery("ALTER TABLE [Executions].[DeferredActionArgs<WriteEventArgs>] DROP CONSTRAINT [FK_DeferredActionArgs<WriteEventArgs>_WriteEventArgs_ActionArgsId];");
            commandExecutor.ExecuteNonQuery("ALTER TABLE [Executions].[GuidanceForActionDispatcherExecution] DROP CONSTRAINT [FK_GuidanceForActionDispatcherExecution_BaseDispatcherExecution_ExecutionId];");
            commandExecutor.ExecuteNonQuery("ALTER TABLE [Executions].[GuidanceForActionDispatcherExecution] DROP CONSTRAINT [FK_GuidanceForActionDispatcherExecution_BaseInterruptionExecution_InterruptionExecutionId];");
            commandExecutor.ExecuteNonQuery("ALTER TABLE [Executions].[GuidanceForMachineRetentionExecution] DROP CONSTRAINT [FK_GuidanceForMachineRetentionExecution_BaseInterruptionExecution_InterruptionExecutionId];");
            commandExecutor.ExecuteNonQuery("ALTER TABLE [Executions].[GuidanceForMachineRetentionExecution] DROP CONSTRAINT [FK_GuidanceForMachineRetentionExecution_RetentionPolicyExecution_ExecutionId];");
            commandExecutor.ExecuteNonQuery("ALTER TABLE [Executions].[GuidanceForNewActionDispatcherExecution] DROP CONSTRAINT [FK_GuidanceForNewActionDispatcherExecution_ActionRetryExecution_ExecutionId];");
            commandExecutor.ExecuteNonQuery("ALTER TABLE [Executions].[GuidanceForNewActionDispatcherExecution] DROP CONSTRAINT [FK_GuidanceForNewActionDispatcherExecution_BaseInterruptionExecution_InterruptionExecutionId];");
            commandExecutor.ExecuteNonQuery("ALTER TABLE [Executions].[KnownExecutionError] DROP CONSTRAINT [FK_KnownExecutionError_CurrentlyExecutingStepsExecution_CurrentlyExecutingStepsExecutionId];");
            // This self-reference lets a KnownExecutionError name another row as its InnerErrorId.
            // It is re-added with ON DELETE NO ACTION, so deleting an error that another error
            // still names as its inner error is refused.
            commandExecutor.ExecuteNonQuery("ALTER TABLE [Executions].[KnownExecutionError] DROP CONSTRAINT [FK_KnownExecutionError_KnownExecutionError_InnerErrorId];");
            commandExecutor.ExecuteNonQuery("ALTER TABLE [Executions].[KnownExecutionError] DROP CONSTRAINT [FK_KnownExecutionError_ParallelMachineExecution_ParallelMachineExecutionId];");
            commandExecutor.ExecuteNonQuery("ALTER TABLE [Executions].[MachineExecutionParallelSlot] DROP CONSTRAINT [FK_MachineExecutionParallelSlot_ParallelMachineExecution_ParallelMachineExecutionId];");
            commandExecutor.ExecuteNonQuery("ALTER TABLE [Executions].[MachineExecutionParallelSlot] DROP CONSTRAINT [FK_MachineExecutionParallelSlot_PlannedExecution<MachineExecution>_CurrentExecutionId];");
            commandExecutor.ExecuteNonQuery("ALTER TABLE [Executions].[MachineRetentionExecution] DROP CONSTRAINT [FK_MachineRetentionExecution_StepExecutionBase_ApplyRetentionStepExecutionId];");
            commandExecutor.ExecuteNonQuery("ALTER TABLE [Executions].[MachineRetentionExecution] DROP CONSTRAINT [FK_MachineRetentionExecution_TransientErrorDetectionForMachineRetentionExecution_TransientErrorDetectionExecutionId];");
            commandExecutor.ExecuteNonQuery("ALTER TABLE [Executions].[PlannedExecution<MachineExecution>] DROP CONSTRAINT [FK_PlannedExecution<MachineExecution>_MachineExecution_WorkItemId];");
            commandExecutor.ExecuteNonQuery("ALTER TABLE [Executions].[PlannedExecution<MachineExecution>] DROP CONSTRAINT [FK_PlannedExecution<MachineExecution>_ParallelMachineExecution_ParallelMachineExecutionId];");
            commandExecutor.ExecuteNonQuery("ALTER TABLE [Executions].[PlannedExecution<StepExecutionBase>] DROP CONSTRAINT [FK_PlannedExecution<StepExecutionBase>_CurrentlyExecutingStepsExecution_CurrentlyExecutingStepsExecutionId];");
            commandExecutor.ExecuteNonQuery("ALTER TABLE [Executions].[PlannedExecution<StepExecutionBase>] DROP CONSTRAINT [FK_PlannedExecution<StepExecutionBase>_StepExecutionBase_WorkItemId];");
            // The column behind this key is dropped below. ProcessExecutions stops pointing at
            // CurrentlyExecutingStepsExecution, and CurrentlyExecutingStepsExecution instead gets
            // a ProcessExecutionId with a unique index.
            commandExecutor.ExecuteNonQuery("ALTER TABLE [Executions].[ProcessExecutions] DROP CONSTRAINT [FK_ProcessExecutions_CurrentlyExecutingStepsExecution_CurrentlyExecutingStepsExecutionId];");
            commandExecutor.ExecuteNonQuery("ALTER TABLE [Executions].[ScriptExecution] DROP CONSTRAINT [FK_ScriptExecution_KnownExecutionError_ErrorId];");
            commandExecutor.ExecuteNonQuery("ALTER TABLE [Executions].[ServerActionHandlerExecution] DROP CONSTRAINT [FK_ServerActionHandlerExecution_HealthCheckExecution_HealthCheckExecutionId];");
            commandExecutor.ExecuteNonQuery("ALTER TABLE [Executions].[ServiceMessage] DROP CONSTRAINT [FK_ServiceMessage_ScriptExecution_ScriptExecutionId];");
            commandExecutor.ExecuteNonQuery("ALTER TABLE [Executions].[ServiceMessageProperty] DROP CONSTRAINT [FK_ServiceMessageProperty_ServiceMessage_ServiceMessageId];");
            commandExecutor.ExecuteNonQuery("ALTER TABLE [Executions].[StepExecutionBase] DROP CONSTRAINT [FK_StepExecutionBase_KnownExecutionError_ErrorId];");
            commandExecutor.ExecuteNonQuery("ALTER TABLE [Executions].[StepExecutionBase] DROP CONSTRAINT [FK_StepExecutionBase_ParallelMachineExecution_ParallelMachineExecutionId];");
            commandExecutor.ExecuteNonQuery("ALTER TABLE [Executions].[StepsExecutionParallelSlot] DROP CONSTRAINT [FK_StepsExecutionParallelSlot_CurrentlyExecutingStepsExecution_CurrentlyExecutingStepsExecutionId];");
            commandExecutor.ExecuteNonQuery("ALTER TABLE [Executions].[StepsExecutionParallelSlot] DROP CONSTRAINT [FK_StepsExecutionParallelSlot_PlannedExecution<StepExecutionBase>_CurrentExecutionId];");
            commandExecutor.ExecuteNonQuery("ALTER TABLE [Executions].[TaskLogState] DROP CONSTRAINT [FK_TaskLogState_ProcessExecutions_ProcessExecutionId];");
            commandExecutor.ExecuteNonQuery("ALTER TABLE [Executions].[TransientErrorDetectionForActionDispatcherExecution] DROP CONSTRAINT [FK_TransientErrorDetectionForActionDispatcherExecution_GuidanceForActionDispatcherExecution_ExecutionId];");
            // This key and the matching one on GuidanceForMachineRetentionExecution sit on
            // ExecutionId columns that are retyped below. ALTER COLUMN fails while a foreign key
            // still uses the column, so both keys must be gone before those statements run.
            commandExecutor.ExecuteNonQuery("ALTER TABLE [Executions].[TransientErrorDetectionForMachineRetentionExecution] DROP CONSTRAINT [FK_TransientErrorDetectionForMachineRetentionExecution_GuidanceForMachineRetentionExecution_ExecutionId];");

            // drop existing indexes
            commandExecutor.ExecuteNonQuery("DROP INDEX [IX_ProcessExecutions_CurrentlyExecutingStepsExecutionId] ON [Executions].[ProcessExecutions];");
            // Each of these indexes covers a column removed in the next block. SQL Server refuses
            // DROP COLUMN while an index depends on the column, so the indexes are dropped first.
            commandExecutor.ExecuteNonQuery("DROP INDEX [IX_KnownExecutionError_CurrentlyExecutingStepsExecutionId] ON [Executions].[KnownExecutionError];");
            commandExecutor.ExecuteNonQuery("DROP INDEX [IX_KnownExecutionError_ParallelMachineExecutionId] ON [Executions].[KnownExecutionError];");

            // drop columns that are about to be changed
            commandExecutor.ExecuteNonQuery(@"
            DECLARE @var0 sysname;
            SELECT @var0 = [d].[name]
            FROM [sys].[default_constraints] [d]
            INNER JOIN [sys].[columns] [c] ON [d].[parent_column_id] = [c].[column_id] AND [d].[parent_object_id] = [c].[object_id]
            WHERE ([d].[parent_object_id] = OBJECT_ID(N'[Executions].[ProcessExecutions]') AND [c].[name] = N'CurrentlyExecutingStepsExecutionId');
            IF @var0 IS NOT NULL EXEC(N'ALTER TABLE [Executions].[ProcessExecutions] DROP CONSTRAINT [' + @var0 + '];');
            ALTER TABLE [Executions].[ProcessExecutions] DROP COLUMN [CurrentlyExecutingStepsExecutionId];
            ");
            // Same three-step pattern as the block above. It looks up the name of any default
            // constraint bound to the column in sys.default_constraints and drops it through
            // dynamic SQL, because such names can be system-generated. Only then does it drop the
            // column. If the column has no default, @var1 stays NULL and only the DROP COLUMN
            // runs.
            commandExecutor.ExecuteNonQuery(@"
            DECLARE @var1 sysname;
            SELECT @var1 = [d].[name]
            FROM [sys].[default_constraints] [d]
            INNER JOIN [sys].[columns] [c] ON [d].[parent_column_id] = [c].[column_id] AND [d].[parent_object_id] = [c].[object_id]
            WHERE ([d].[parent_object_id] = OBJECT_ID(N'[Executions].[KnownExecutionError]') AND [c].[name] = N'CurrentlyExecutingStepsExecutionId');
            IF @var1 IS NOT NULL EXEC(N'ALTER TABLE [Executions].[KnownExecutionError] DROP CONSTRAINT [' + @var1 + '];');
            ALTER TABLE [Executions].[KnownExecutionError] DROP COLUMN [CurrentlyExecutingStepsExecutionId];
            ");
            // Last of the three column removals. After it, KnownExecutionError keeps no link to
            // CurrentlyExecutingStepsExecution or ParallelMachineExecution. A new link to errors
            // is added further down as PlannedExecution<StepExecutionBase>.ErrorId.
            commandExecutor.ExecuteNonQuery(@"
            DECLARE @var2 sysname;
            SELECT @var2 = [d].[name]
            FROM [sys].[default_constraints] [d]
            INNER JOIN [sys].[columns] [c] ON [d].[parent_column_id] = [c].[column_id] AND [d].[parent_object_id] = [c].[object_id]
            WHERE ([d].[parent_object_id] = OBJECT_ID(N'[Executions].[KnownExecutionError]') AND [c].[name] = N'ParallelMachineExecutionId');
            IF @var2 IS NOT NULL EXEC(N'ALTER TABLE [Executions].[KnownExecutionError] DROP CONSTRAINT [' + @var2 + '];');
            ALTER TABLE [Executions].[KnownExecutionError] DROP COLUMN [ParallelMachineExecutionId];
            ");

            // Adding a NOT NULL column needs a default, so a named default of N'' is attached.
            // Giving the default a fixed name lets a later step drop it without a catalog lookup.
            // Once the key at the end of the method exists, a row left with N'' must match a
            // ProcessExecutions Id, so inserts have to supply a real process execution id.
            commandExecutor.ExecuteNonQuery("ALTER TABLE [Executions].[UpdateMachinesInDeploymentExecution] ADD [ProcessExecutionId] nvarchar(450) NOT NULL CONSTRAINT DF_UpdateMachinesInDeploymentExecution_ProcessExecutionId DEFAULT N'';");

            // The index on ExecutionId is dropped because the column's type and nullability change
            // next. It is rebuilt once the new definition is in place.
            commandExecutor.ExecuteNonQuery("DROP INDEX [IX_TransientErrorDetectionForMachineRetentionExecution_ExecutionId] ON [Executions].[TransientErrorDetectionForMachineRetentionExecution];");
            // Removes any default on ExecutionId, then replaces NULLs with the same value the new
            // default will supply. ALTER COLUMN to NOT NULL fails if any NULL remains, so this
            // UPDATE has to run before it.
            commandExecutor.ExecuteNonQuery(@"
            DECLARE @var3 sysname;
            SELECT @var3 = [d].[name]
            FROM [sys].[default_constraints] [d]
            INNER JOIN [sys].[columns] [c] ON [d].[parent_column_id] = [c].[column_id] AND [d].[parent_object_id] = [c].[object_id]
            WHERE ([d].[parent_object_id] = OBJECT_ID(N'[Executions].[TransientErrorDetectionForMachineRetentionExecution]') AND [c].[name] = N'ExecutionId');
            IF @var3 IS NOT NULL EXEC(N'ALTER TABLE [Executions].[TransientErrorDetectionForMachineRetentionExecution] DROP CONSTRAINT [' + @var3 + '];');
            UPDATE [Executions].[TransientErrorDetectionForMachineRetentionExecution] SET [ExecutionId] = '00000000-0000-0000-0000-000000000000' WHERE [ExecutionId] IS NULL;
            ");
            // Retypes ExecutionId to a non-nullable uniqueidentifier. The key added at the end
            // points it at GuidanceForMachineRetentionExecution with ON DELETE CASCADE.
            commandExecutor.ExecuteNonQuery("ALTER TABLE [Executions].[TransientErrorDetectionForMachineRetentionExecution] ALTER COLUMN [ExecutionId] uniqueidentifier NOT NULL;");
            // The default is re-added under a fixed name after the ALTER COLUMN. Rows inserted
            // without an ExecutionId get this value, and once the key exists they are accepted
            // only if a GuidanceForMachineRetentionExecution row has that Id.
            commandExecutor.ExecuteNonQuery("ALTER TABLE [Executions].[TransientErrorDetectionForMachineRetentionExecution] ADD CONSTRAINT DF_TransientErrorDetectionForMachineRetentionExecution_ExecutionId DEFAULT '00000000-0000-0000-0000-000000000000' FOR [ExecutionId];");
            // Rebuilds the index dropped above, now on the retyped column. It also lets cascading
            // deletes from GuidanceForMachineRetentionExecution find matching rows by index.
            commandExecutor.ExecuteNonQuery("CREATE INDEX [IX_TransientErrorDetectionForMachineRetentionExecution_ExecutionId] ON [Executions].[TransientErrorDetectionForMachineRetentionExecution] ([ExecutionId]);");

            // Nullable with no default. A StepExecutionBase row may have no process execution,
            // because a foreign key is not checked on a NULL value. Rows that do carry an id are
            // removed when that ProcessExecutions row is deleted.
            commandExecutor.ExecuteNonQuery("ALTER TABLE [Executions].[StepExecutionBase] ADD [ProcessExecutionId] nvarchar(450) NULL;");

            // Non-nullable link from a retention-policy execution to its step. The key added at
            // the end cascades, so deleting a StepExecutionBase row removes its
            // RetentionPolicyExecution rows.
            commandExecutor.ExecuteNonQuery("ALTER TABLE [Executions].[RetentionPolicyExecution] ADD [StepExecutionId] nvarchar(450) NOT NULL CONSTRAINT DF_RetentionPolicyExecution_StepExecutionId DEFAULT N'';");

            // Nullable error link for a planned step. Its key to KnownExecutionError uses NO
            // ACTION, so an error still referenced here cannot be deleted on its own.
            commandExecutor.ExecuteNonQuery("ALTER TABLE [Executions].[PlannedExecution<StepExecutionBase>] ADD [ErrorId] uniqueidentifier NULL;");

            // Nullable link from ParallelMachineExecution to ProcessExecutions. Rows with an id
            // are removed in cascade when their process execution is deleted, and rows left NULL
            // are not.
            commandExecutor.ExecuteNonQuery("ALTER TABLE [Executions].[ParallelMachineExecution] ADD [ProcessExecutionId] nvarchar(450) NULL;");

            // Ties every MachineExecution row to a StepExecutionBase row. Through the cascading
            // key at the end, deleting a step removes its machine executions.
            commandExecutor.ExecuteNonQuery("ALTER TABLE [Executions].[MachineExecution] ADD [StepExecutionId] nvarchar(450) NOT NULL CONSTRAINT DF_MachineExecution_StepExecutionId DEFAULT N'';");

            // Non-nullable process-execution link for health checks. It gets a named N'' default
            // like the other added NOT NULL columns.
            commandExecutor.ExecuteNonQuery("ALTER TABLE [Executions].[HealthCheckExecution] ADD [ProcessExecutionId] nvarchar(450) NOT NULL CONSTRAINT DF_HealthCheckExecution_ProcessExecutionId DEFAULT N'';");

            // The same drop-index, drop-default, fill-NULLs, retype, re-add-default, re-index
            // sequence used above for TransientErrorDetectionForMachineRetentionExecution, applied
            // here to GuidanceForMachineRetentionExecution.ExecutionId.
            commandExecutor.ExecuteNonQuery("DROP INDEX [IX_GuidanceForMachineRetentionExecution_ExecutionId] ON [Executions].[GuidanceForMachineRetentionExecution];");
            commandExecutor.ExecuteNonQuery(@"
            DECLARE @var4 sysname;
            SELECT @var4 = [d].[name]
            FROM [sys].[default_constraints] [d]
            INNER JOIN [sys].[columns] [c] ON [d].[parent_column_id] = [c].[column_id] AND [d].[parent_object_id] = [c].[object_id]
            WHERE ([d].[parent_object_id] = OBJECT_ID(N'[Executions].[GuidanceForMachineRetentionExecution]') AND [c].[name] = N'ExecutionId');
            IF @var4 IS NOT NULL EXEC(N'ALTER TABLE [Executions].[GuidanceForMachineRetentionExecution] DROP CONSTRAINT [' + @var4 + '];');
            UPDATE [Executions].[GuidanceForMachineRetentionExecution] SET [ExecutionId] = N'' WHERE [ExecutionId] IS NULL;
            ");
            // nvarchar(450) holds at most 450 two-byte characters, which is 900 bytes. The index
            // rebuilt below keys on this column.
            commandExecutor.ExecuteNonQuery("ALTER TABLE [Executions].[GuidanceForMachineRetentionExecution] ALTER COLUMN [ExecutionId] nvarchar(450) NOT NULL;");
            commandExecutor.ExecuteNonQuery("ALTER TABLE [Executions].[GuidanceForMachineRetentionExecution] ADD CONSTRAINT DF_GuidanceForMachineRetentionExecution_ExecutionId DEFAULT N'' FOR [ExecutionId];");
            commandExecutor.ExecuteNonQuery("CREATE INDEX [IX_GuidanceForMachineRetentionExecution_ExecutionId] ON [Executions].[GuidanceForMachineRetentionExecution] ([ExecutionId]);");

            // One process execution per row. The unique index created below means at most one
            // CurrentlyExecutingStepsExecution row may carry a given ProcessExecutionId.
            commandExecutor.ExecuteNonQuery("ALTER TABLE [Executions].[CurrentlyExecutingStepsExecution] ADD [ProcessExecutionId] nvarchar(450) NOT NULL CONSTRAINT DF_CurrentlyExecutingStepsExecution_ProcessExecutionId DEFAULT N'';");

            // Any bound default is dropped first because ALTER COLUMN fails on a column that a
            // default constraint depends on. The column is then made non-nullable, and no default
            // is put back. Inserts into CalamariExecution must therefore always supply a
            // ProcessExecutionId.
            commandExecutor.ExecuteNonQuery(@"
            DECLARE @var5 sysname;
            SELECT @var5 = [d].[name]
            FROM [sys].[default_constraints] [d]
            INNER JOIN [sys].[columns] [c] ON [d].[parent_column_id] = [c].[column_id] AND [d].[parent_object_id] = [c].[object_id]
            WHERE ([d].[parent_object_id] = OBJECT_ID(N'[Executions].[CalamariExecution]') AND [c].[name] = N'ProcessExecutionId');
            IF @var5 IS NOT NULL EXEC(N'ALTER TABLE [Executions].[CalamariExecution] DROP CONSTRAINT [' + @var5 + '];');
            ALTER TABLE [Executions].[CalamariExecution] ALTER COLUMN [ProcessExecutionId] nvarchar(450) NOT NULL;
            ");

            // Worker-releasing rows get a non-nullable process link. The key at the end deletes
            // them in cascade with their process execution.
            commandExecutor.ExecuteNonQuery("ALTER TABLE [Executions].[BaseWorkerReleasingExecution] ADD [ProcessExecutionId] nvarchar(450) NOT NULL CONSTRAINT DF_BaseWorkerReleasingExecution_ProcessExecutionId DEFAULT N'';");

            // Same treatment for worker-leasing rows, with a named N'' default and a cascading key
            // to ProcessExecutions.
            commandExecutor.ExecuteNonQuery("ALTER TABLE [Executions].[BaseWorkerLeasingExecution] ADD [ProcessExecutionId] nvarchar(450) NOT NULL CONSTRAINT DF_BaseWorkerLeasingExecution_ProcessExecutionId DEFAULT N'';");

            // Non-nullable step link. Through its cascading key, deleting a StepExecutionBase row
            // removes its BaseScriptOutputActionExecution rows.
            commandExecutor.ExecuteNonQuery("ALTER TABLE [Executions].[BaseScriptOutputActionExecution] ADD [StepExecutionId] nvarchar(450) NOT NULL CONSTRAINT DF_BaseScriptOutputActionExecution_StepExecutionId DEFAULT N'';");

            // Interruption rows become owned by a process execution and are removed in cascade
            // with it.
            commandExecutor.ExecuteNonQuery("ALTER TABLE [Executions].[BaseInterruptionExecution] ADD [ProcessExecutionId] nvarchar(450) NOT NULL CONSTRAINT DF_BaseInterruptionExecution_ProcessExecutionId DEFAULT N'';");

            // Dispatcher rows become owned by a process execution. Its cascading delete also
            // reaches GuidanceForActionDispatcherExecution and, from there,
            // TransientErrorDetectionForActionDispatcherExecution.
            commandExecutor.ExecuteNonQuery("ALTER TABLE [Executions].[BaseDispatcherExecution] ADD [ProcessExecutionId] nvarchar(450) NOT NULL CONSTRAINT DF_BaseDispatcherExecution_ProcessExecutionId DEFAULT N'';");

            // Nullable, so a delay execution need not belong to a step. Delay rows that do carry a
            // step id are removed in cascade with that step.
            commandExecutor.ExecuteNonQuery("ALTER TABLE [Executions].[BaseDelayExecution] ADD [StepExecutionId] nvarchar(450) NULL;");

            // create new indexes
            commandExecutor.ExecuteNonQuery("CREATE INDEX [IX_UpdateMachinesInDeploymentExecution_ProcessExecutionId] ON [Executions].[UpdateMachinesInDeploymentExecution] ([ProcessExecutionId]);");
            // There is one index for each column added or changed above. It lets the cascading and
            // NO ACTION checks below find child rows by parent id through an index when a parent
            // row is deleted.
            commandExecutor.ExecuteNonQuery("CREATE INDEX [IX_StepExecutionBase_ProcessExecutionId] ON [Executions].[StepExecutionBase] ([ProcessExecutionId]);");
            commandExecutor.ExecuteNonQuery("CREATE INDEX [IX_RetentionPolicyExecution_StepExecutionId] ON [Executions].[RetentionPolicyExecution] ([StepExecutionId]);");
            commandExecutor.ExecuteNonQuery("CREATE INDEX [IX_PlannedExecution<StepExecutionBase>_ErrorId] ON [Executions].[PlannedExecution<StepExecutionBase>] ([ErrorId]);");
            commandExecutor.ExecuteNonQuery("CREATE INDEX [IX_ParallelMachineExecution_ProcessExecutionId] ON [Executions].[ParallelMachineExecution] ([ProcessExecutionId]);");
            commandExecutor.ExecuteNonQuery("CREATE INDEX [IX_MachineExecution_StepExecutionId] ON [Executions].[MachineExecution] ([StepExecutionId]);");
            commandExecutor.ExecuteNonQuery("CREATE INDEX [IX_HealthCheckExecution_ProcessExecutionId] ON [Executions].[HealthCheckExecution] ([ProcessExecutionId]);");
            // Unique, unlike its neighbours. For example, two rows inserted without a
            // ProcessExecutionId would both get the N'' default, and the second insert would fail
            // on this index.
            commandExecutor.ExecuteNonQuery("CREATE UNIQUE INDEX [IX_CurrentlyExecutingStepsExecution_ProcessExecutionId] ON [Executions].[CurrentlyExecutingStepsExecution] ([ProcessExecutionId]);");
            commandExecutor.ExecuteNonQuery("CREATE INDEX [IX_CalamariExecution_ProcessExecutionId] ON [Executions].[CalamariExecution] ([ProcessExecutionId]);");
            commandExecutor.ExecuteNonQuery("CREATE INDEX [IX_BaseWorkerReleasingExecution_ProcessExecutionId] ON [Executions].[BaseWorkerReleasingExecution] ([ProcessExecutionId]);");
            commandExecutor.ExecuteNonQuery("CREATE INDEX [IX_BaseWorkerLeasingExecution_ProcessExecutionId] ON [Executions].[BaseWorkerLeasingExecution] ([ProcessExecutionId]);");
            commandExecutor.ExecuteNonQuery("CREATE INDEX [IX_BaseScriptOutputActionExecution_StepExecutionId] ON [Executions].[BaseScriptOutputActionExecution] ([StepExecutionId]);");
            commandExecutor.ExecuteNonQuery("CREATE INDEX [IX_BaseInterruptionExecution_ProcessExecutionId] ON [Executions].[BaseInterruptionExecution] ([ProcessExecutionId]);");
            commandExecutor.ExecuteNonQuery("CREATE INDEX [IX_BaseDispatcherExecution_ProcessExecutionId] ON [Executions].[BaseDispatcherExecution] ([ProcessExecutionId]);");
            commandExecutor.ExecuteNonQuery("CREATE INDEX [IX_BaseDelayExecution_StepExecutionId] ON [Executions].[BaseDelayExecution] ([StepExecutionId]);");

            // create constraints
            commandExecutor.ExecuteNonQuery("ALTER TABLE [Executions].[AcquisitionTaskPlanExecution] ADD CONSTRAINT [FK_AcquisitionTaskPlanExecution_StepExecutionBase_PackageAcquisitionExecutionId] FOREIGN KEY ([PackageAcquisitionExecutionId]) REFERENCES [Executions].[StepExecutionBase] ([Id]) ON DELETE CASCADE;");
            commandExecutor.ExecuteNonQuery("ALTER TABLE [Executions].[ActionExecution] ADD CONSTRAINT [FK_ActionExecution_MachineExecution_MachineExecutionId] FOREIGN KEY ([MachineExecutionId]) REFERENCES [Executions].[MachineExecution] ([Id]) ON DELETE CASCADE;");
            // NO ACTION means a TransientErrorDetectionForActionDispatcherExecution row cannot be
            // deleted while an ActionExecution row still points at it, unless the same statement's
            // cascades also remove that ActionExecution row.
            commandExecutor.ExecuteNonQuery("ALTER TABLE [Executions].[ActionExecution] ADD CONSTRAINT [FK_ActionExecution_TransientErrorDetectionForActionDispatcherExecution_TransientErrorDetectionExecutionId] FOREIGN KEY ([TransientErrorDetectionExecutionId]) REFERENCES [Executions].[TransientErrorDetectionForActionDispatcherExecution] ([Id]) ON DELETE NO ACTION;");
            commandExecutor.ExecuteNonQuery("ALTER TABLE [Executions].[ActionExecutorExecution] ADD CONSTRAINT [FK_ActionExecutorExecution_BaseCalamariCommandExecution_CalamariCommandExecutionId] FOREIGN KEY ([CalamariCommandExecutionId]) REFERENCES [Executions].[BaseCalamariCommandExecution] ([Id]) ON DELETE CASCADE;");
            commandExecutor.ExecuteNonQuery("ALTER TABLE [Executions].[ActionRetryExecution] ADD CONSTRAINT [FK_ActionRetryExecution_ActionExecutorExecution_ActionExecutorExecutionId] FOREIGN KEY ([ActionExecutorExecutionId]) REFERENCES [Executions].[ActionExecutorExecution] ([Id]) ON DELETE CASCADE;");
            commandExecutor.ExecuteNonQuery("ALTER TABLE [Executions].[ActionRetryExecution] ADD CONSTRAINT [FK_ActionRetryExecution_BaseDelayExecution_DelayExecutionId] FOREIGN KEY ([DelayExecutionId]) REFERENCES [Executions].[BaseDelayExecution] ([Id]) ON DELETE NO ACTION;");
            commandExecutor.ExecuteNonQuery("ALTER TABLE [Executions].[BaseCalamariCommandExecution] ADD CONSTRAINT [FK_BaseCalamariCommandExecution_CalamariExecution_CalamariExecutionId] FOREIGN KEY ([CalamariExecutionId]) REFERENCES [Executions].[CalamariExecution] ([Id]) ON DELETE CASCADE;");
            commandExecutor.ExecuteNonQuery("ALTER TABLE [Executions].[BaseDelayExecution] ADD CONSTRAINT [FK_BaseDelayExecution_StepExecutionBase_StepExecutionId] FOREIGN KEY ([StepExecutionId]) REFERENCES [Executions].[StepExecutionBase] ([Id]) ON DELETE CASCADE;");
            commandExecutor.ExecuteNonQuery("ALTER TABLE [Executions].[BaseDispatcherExecution] ADD CONSTRAINT [FK_BaseDispatcherExecution_BaseWorkerLeasingExecution_WorkerLeasingExecutionId] FOREIGN KEY ([WorkerLeasingExecutionId]) REFERENCES [Executions].[BaseWorkerLeasingExecution] ([Id]) ON DELETE NO ACTION;");
            commandExecutor.ExecuteNonQuery("ALTER TABLE [Executions].[BaseDispatcherExecution] ADD CONSTRAINT [FK_BaseDispatcherExecution_BaseWorkerReleasingExecution_WorkerReleasingExecutionId] FOREIGN KEY ([WorkerReleasingExecutionId]) REFERENCES [Executions].[BaseWorkerReleasingExecution] ([Id]) ON DELETE NO ACTION;");
            commandExecutor.ExecuteNonQuery("ALTER TABLE [Executions].[BaseDispatcherExecution] ADD CONSTRAINT [FK_BaseDispatcherExecution_GuidanceForNewActionDispatcherExecution_GuidanceForNewActionDispatcherExecutionId] FOREIGN KEY ([GuidanceForNewActionDispatcherExecutionId]) REFERENCES [Executions].[GuidanceForNewActionDispatcherExecution] ([Id]) ON DELETE NO ACTION;");
            // With NO ACTION, deleting a KnownExecutionError still named by a dispatcher's
            // ErrorDetectedId is refused. The dispatcher row has to go first, for example through
            // the cascade from its ProcessExecutions row.
            commandExecutor.ExecuteNonQuery("ALTER TABLE [Executions].[BaseDispatcherExecution] ADD CONSTRAINT [FK_BaseDispatcherExecution_KnownExecutionError_ErrorDetectedId] FOREIGN KEY ([ErrorDetectedId]) REFERENCES [Executions].[KnownExecutionError] ([Id]) ON DELETE NO ACTION;");
            commandExecutor.ExecuteNonQuery("ALTER TABLE [Executions].[BaseDispatcherExecution] ADD CONSTRAINT [FK_BaseDispatcherExecution_ProcessExecutions_ProcessExecutionId] FOREIGN KEY ([ProcessExecutionId]) REFERENCES [Executions].[ProcessExecutions] ([Id]) ON DELETE CASCADE;");
            commandExecutor.ExecuteNonQuery("ALTER TABLE [Executions].[BaseDispatcherExecution] ADD CONSTRAINT [FK_BaseDispatcherExecution_ServerActionHandlerExecution_ServerActionHandlerExecutionId] FOREIGN KEY ([ServerActionHandlerExecutionId]) REFERENCES [Executions].[ServerActionHandlerExecution] ([Id]) ON DELETE NO ACTION;");
            commandExecutor.ExecuteNonQuery("ALTER TABLE [Executions].[BaseInterruptionExecution] ADD CONSTRAINT [FK_BaseInterruptionExecution_ProcessExecutions_ProcessExecutionId] FOREIGN KEY ([ProcessExecutionId]) REFERENCES [Executions].[ProcessExecutions] ([Id]) ON DELETE CASCADE;");
            commandExecutor.ExecuteNonQuery("ALTER TABLE [Executions].[BaseScriptOutputActionExecution] ADD CONSTRAINT [FK_BaseScriptOutputActionExecution_StepExecutionBase_StepExecutionId] FOREIGN KEY ([StepExecutionId]) REFERENCES [Executions].[StepExecutionBase] ([Id]) ON DELETE CASCADE;");
            commandExecutor.ExecuteNonQuery("ALTER TABLE [Executions].[BaseWorkerLeasingExecution] ADD CONSTRAINT [FK_BaseWorkerLeasingExecution_ProcessExecutions_ProcessExecutionId] FOREIGN KEY ([ProcessExecutionId]) REFERENCES [Executions].[ProcessExecutions] ([Id]) ON DELETE CASCADE;");
            commandExecutor.ExecuteNonQuery("ALTER TABLE [Executions].[BaseWorkerReleasingExecution] ADD CONSTRAINT [FK_BaseWorkerReleasingExecution_ProcessExecutions_ProcessExecutionId] FOREIGN KEY ([ProcessExecutionId]) REFERENCES [Executions].[ProcessExecutions] ([Id]) ON DELETE CASCADE;");
            // Cascading delete chain: removing a KnownExecutionError removes the CalamariExecution
            // rows using it as ErrorId. Through the keys added here for those tables, it then
            // removes their BaseCalamariCommandExecution, ActionExecutorExecution,
            // ActionRetryExecution and GuidanceForNewActionDispatcherExecution rows in turn.
            commandExecutor.ExecuteNonQuery("ALTER TABLE [Executions].[CalamariExecution] ADD CONSTRAINT [FK_CalamariExecution_KnownExecutionError_ErrorId] FOREIGN KEY ([ErrorId]) REFERENCES [Executions].[KnownExecutionError] ([Id]) ON DELETE CASCADE;");
            commandExecutor.ExecuteNonQuery("ALTER TABLE [Executions].[CalamariExecution] ADD CONSTRAINT [FK_CalamariExecution_ProcessExecutions_ProcessExecutionId] FOREIGN KEY ([ProcessExecutionId]) REFERENCES [Executions].[ProcessExecutions] ([Id]) ON DELETE CASCADE;");
            commandExecutor.ExecuteNonQuery("ALTER TABLE [Executions].[CurrentlyExecutingStepsExecution] ADD CONSTRAINT [FK_CurrentlyExecutingStepsExecution_ProcessExecutions_ProcessExecutionId] FOREIGN KEY ([ProcessExecutionId]) REFERENCES [Executions].[ProcessExecutions] ([Id]) ON DELETE CASCADE;");
            commandExecutor.ExecuteNonQuery("ALTER TABLE [Executions].[DeferredActionArgs<WriteEventArgs>] ADD CONSTRAINT [FK_DeferredActionArgs<WriteEventArgs>_SensitiveDataMaskState<WriteEventArgs>_SensitiveDataMaskState<WriteEventArgs>Id] FOREIGN KEY ([SensitiveDataMaskState<WriteEventArgs>Id]) REFERENCES [Executions].[SensitiveDataMaskState<WriteEventArgs>] ([Id]) ON DELETE CASCADE;");
            commandExecutor.ExecuteNonQuery("ALTER TABLE [Executions].[DeferredActionArgs<WriteEventArgs>] ADD CONSTRAINT [FK_DeferredActionArgs<WriteEventArgs>_WriteEventArgs_ActionArgsId] FOREIGN KEY ([ActionArgsId]) REFERENCES [Executions].[WriteEventArgs] ([Id]) ON DELETE CASCADE;");
            commandExecutor.ExecuteNonQuery("ALTER TABLE [Executions].[GuidanceForActionDispatcherExecution] ADD CONSTRAINT [FK_GuidanceForActionDispatcherExecution_BaseDispatcherExecution_ExecutionId] FOREIGN KEY ([ExecutionId]) REFERENCES [Executions].[BaseDispatcherExecution] ([Id]) ON DELETE CASCADE;");
            commandExecutor.ExecuteNonQuery("ALTER TABLE [Executions].[GuidanceForActionDispatcherExecution] ADD CONSTRAINT [FK_GuidanceForActionDispatcherExecution_BaseInterruptionExecution_InterruptionExecutionId] FOREIGN KEY ([InterruptionExecutionId]) REFERENCES [Executions].[BaseInterruptionExecution] ([Id]) ON DELETE NO ACTION;");
            commandExecutor.ExecuteNonQuery("ALTER TABLE [Executions].[GuidanceForMachineRetentionExecution] ADD CONSTRAINT [FK_GuidanceForMachineRetentionExecution_BaseInterruptionExecution_InterruptionExecutionId] FOREIGN KEY ([InterruptionExecutionId]) REFERENCES [Executions].[BaseInterruptionExecution] ([Id]) ON DELETE NO ACTION;");
            commandExecutor.ExecuteNonQuery("ALTER TABLE [Executions].[GuidanceForMachineRetentionExecution] ADD CONSTRAINT [FK_GuidanceForMachineRetentionExecution_RetentionPolicyExecution_ExecutionId] FOREIGN KEY ([ExecutionId]) REFERENCES [Executions].[RetentionPolicyExecution] ([Id]) ON DELETE CASCADE;");
            commandExecutor.ExecuteNonQuery("ALTER TABLE [Executions].[GuidanceForNewActionDispatcherExecution] ADD CONSTRAINT [FK_GuidanceForNewActionDispatcherExecution_ActionRetryExecution_ExecutionId] FOREIGN KEY ([ExecutionId]) REFERENCES [Executions].[ActionRetryExecution] ([Id]) ON DELETE CASCADE;");
            commandExecutor.ExecuteNonQuery("ALTER TABLE [Executions].[GuidanceForNewActionDispatcherExecution] ADD CONSTRAINT [FK_GuidanceForNewActionDispatcherExecution_BaseInterruptionExecution_InterruptionExecutionId] FOREIGN KEY ([InterruptionExecutionId]) REFERENCES [Executions].[BaseInterruptionExecution] ([Id]) ON DELETE NO ACTION;");
            commandExecutor.ExecuteNonQuery("ALTER TABLE [Executions].[HealthCheckExecution] ADD CONSTRAINT [FK_HealthCheckExecution_ProcessExecutions_ProcessExecutionId] FOREIGN KEY ([ProcessExecutionId]) REFERENCES [Executions].[ProcessExecutions] ([Id]) ON DELETE CASCADE;");
            // Re-added as NO ACTION. A cascade on this self-reference would be a cycle, which SQL
            // Server does not allow for cascading keys.
            commandExecutor.ExecuteNonQuery("ALTER TABLE [Executions].[KnownExecutionError] ADD CONSTRAINT [FK_KnownExecutionError_KnownExecutionError_InnerErrorId] FOREIGN KEY ([InnerErrorId]) REFERENCES [Executions].[KnownExecutionError] ([Id]) ON DELETE NO ACTION;");
            // Cascading delete chain: deleting a StepExecutionBase row removes its
            // MachineExecution rows. Those in turn remove their ActionExecution rows and their
            // PlannedExecution<MachineExecution> rows.
            commandExecutor.ExecuteNonQuery("ALTER TABLE [Executions].[MachineExecution] ADD CONSTRAINT [FK_MachineExecution_StepExecutionBase_StepExecutionId] FOREIGN KEY ([StepExecutionId]) REFERENCES [Executions].[StepExecutionBase] ([Id]) ON DELETE CASCADE;");
            commandExecutor.ExecuteNonQuery("ALTER TABLE [Executions].[MachineExecutionParallelSlot] ADD CONSTRAINT [FK_MachineExecutionParallelSlot_ParallelMachineExecution_ParallelMachineExecutionId] FOREIGN KEY ([ParallelMachineExecutionId]) REFERENCES [Executions].[ParallelMachineExecution] ([Id]) ON DELETE CASCADE;");
            commandExecutor.ExecuteNonQuery("ALTER TABLE [Executions].[MachineExecutionParallelSlot] ADD CONSTRAINT [FK_MachineExecutionParallelSlot_PlannedExecution<MachineExecution>_CurrentExecutionId] FOREIGN KEY ([CurrentExecutionId]) REFERENCES [Executions].[PlannedExecution<MachineExecution>] ([Id]) ON DELETE NO ACTION;");
            commandExecutor.ExecuteNonQuery("ALTER TABLE [Executions].[MachineRetentionExecution] ADD CONSTRAINT [FK_MachineRetentionExecution_StepExecutionBase_ApplyRetentionStepExecutionId] FOREIGN KEY ([ApplyRetentionStepExecutionId]) REFERENCES [Executions].[StepExecutionBase] ([Id]) ON DELETE CASCADE;");
            commandExecutor.ExecuteNonQuery("ALTER TABLE [Executions].[MachineRetentionExecution] ADD CONSTRAINT [FK_MachineRetentionExecution_TransientErrorDetectionForMachineRetentionExecution_TransientErrorDetectionExecutionId] FOREIGN KEY ([TransientErrorDetectionExecutionId]) REFERENCES [Executions].[TransientErrorDetectionForMachineRetentionExecution] ([Id]) ON DELETE NO ACTION;");
            commandExecutor.ExecuteNonQuery("ALTER TABLE [Executions].[ParallelMachineExecution] ADD CONSTRAINT [FK_ParallelMachineExecution_ProcessExecutions_ProcessExecutionId] FOREIGN KEY ([ProcessExecutionId]) REFERENCES [Executions].[ProcessExecutions] ([Id]) ON DELETE CASCADE;");
            commandExecutor.ExecuteNonQuery("ALTER TABLE [Executions].[PlannedExecution<MachineExecution>] ADD CONSTRAINT [FK_PlannedExecution<MachineExecution>_MachineExecution_WorkItemId] FOREIGN KEY ([WorkItemId]) REFERENCES [Executions].[MachineExecution] ([Id]) ON DELETE CASCADE;");
            commandExecutor.ExecuteNonQuery("ALTER TABLE [Executions].[PlannedExecution<MachineExecution>] ADD CONSTRAINT [FK_PlannedExecution<MachineExecution>_ParallelMachineExecution_ParallelMachineExecutionId] FOREIGN KEY ([ParallelMachineExecutionId]) REFERENCES [Executions].[ParallelMachineExecution] ([Id]) ON DELETE NO ACTION;");
            // NO ACTION here, while the CASCADE key on StepsExecutionParallelSlot below also
            // points at CurrentlyExecutingStepsExecution. A CurrentlyExecutingStepsExecution row
            // can only be deleted once no planned step still references it, or when the same
            // statement's cascades remove those planned steps as well.
            commandExecutor.ExecuteNonQuery("ALTER TABLE [Executions].[PlannedExecution<StepExecutionBase>] ADD CONSTRAINT [FK_PlannedExecution<StepExecutionBase>_CurrentlyExecutingStepsExecution_CurrentlyExecutingStepsExecutionId] FOREIGN KEY ([CurrentlyExecutingStepsExecutionId]) REFERENCES [Executions].[CurrentlyExecutingStepsExecution] ([Id]) ON DELETE NO ACTION;");
            commandExecutor.ExecuteNonQuery("ALTER TABLE [Executions].[PlannedExecution<StepExecutionBase>] ADD CONSTRAINT [FK_PlannedExecution<StepExecutionBase>_KnownExecutionError_ErrorId] FOREIGN KEY ([ErrorId]) REFERENCES [Executions].[KnownExecutionError] ([Id]) ON DELETE NO ACTION;");
            commandExecutor.ExecuteNonQuery("ALTER TABLE [Executions].[PlannedExecution<StepExecutionBase>] ADD CONSTRAINT [FK_PlannedExecution<StepExecutionBase>_StepExecutionBase_WorkItemId] FOREIGN KEY ([WorkItemId]) REFERENCES [Executions].[StepExecutionBase] ([Id]) ON DELETE CASCADE;");
            commandExecutor.ExecuteNonQuery("ALTER TABLE [Executions].[RetentionPolicyExecution] ADD CONSTRAINT [FK_RetentionPolicyExecution_StepExecutionBase_StepExecutionId] FOREIGN KEY ([StepExecutionId]) REFERENCES [Executions].[StepExecutionBase] ([Id]) ON DELETE CASCADE;");
            commandExecutor.ExecuteNonQuery("ALTER TABLE [Executions].[ScriptExecution] ADD CONSTRAINT [FK_ScriptExecution_KnownExecutionError_ErrorId] FOREIGN KEY ([ErrorId]) REFERENCES [Executions].[KnownExecutionError] ([Id]) ON DELETE NO ACTION;");
            commandExecutor.ExecuteNonQuery("ALTER TABLE [Executions].[ServerActionHandlerExecution] ADD CONSTRAINT [FK_ServerActionHandlerExecution_HealthCheckExecution_HealthCheckExecutionId] FOREIGN KEY ([HealthCheckExecutionId]) REFERENCES [Executions].[HealthCheckExecution] ([Id]) ON DELETE NO ACTION;");
            commandExecutor.ExecuteNonQuery("ALTER TABLE [Executions].[ServiceMessage] ADD CONSTRAINT [FK_ServiceMessage_ScriptExecution_ScriptExecutionId] FOREIGN KEY ([ScriptExecutionId]) REFERENCES [Executions].[ScriptExecution] ([Id]) ON DELETE CASCADE;");
            // Cascading delete chain: deleting a ScriptExecution row removes its ServiceMessage
            // rows, and each of those removes its ServiceMessageProperty rows.
            commandExecutor.ExecuteNonQuery("ALTER TABLE [Executions].[ServiceMessageProperty] ADD CONSTRAINT [FK_ServiceMessageProperty_ServiceMessage_ServiceMessageId] FOREIGN KEY ([ServiceMessageId]) REFERENCES [Executions].[ServiceMessage] ([Id]) ON DELETE CASCADE;");
            commandExecutor.ExecuteNonQuery("ALTER TABLE [Executions].[StepExecutionBase] ADD CONSTRAINT [FK_StepExecutionBase_KnownExecutionError_ErrorId] FOREIGN KEY ([ErrorId]) REFERENCES [Executions].[KnownExecutionError] ([Id]) ON DELETE NO ACTION;");
            commandExecutor.ExecuteNonQuery("ALTER TABLE [Executions].[StepExecutionBase] ADD CONSTRAINT [FK_StepExecutionBase_ParallelMachineExecution_ParallelMachineExecutionId] FOREIGN KEY ([ParallelMachineExecutionId]) REFERENCES [Executions].[ParallelMachineExecution] ([Id]) ON DELETE NO ACTION;");
            // Cascading delete chain: deleting one ProcessExecutions row removes every
            // StepExecutionBase row carrying its id. The keys above then remove those steps'
            // MachineExecution, RetentionPolicyExecution, BaseDelayExecution and
            // BaseScriptOutputActionExecution rows. From MachineExecution the delete reaches
            // ActionExecution as well.
            commandExecutor.ExecuteNonQuery("ALTER TABLE [Executions].[StepExecutionBase] ADD CONSTRAINT [FK_StepExecutionBase_ProcessExecutions_ProcessExecutionId] FOREIGN KEY ([ProcessExecutionId]) REFERENCES [Executions].[ProcessExecutions] ([Id]) ON DELETE CASCADE;");
            commandExecutor.ExecuteNonQuery("ALTER TABLE [Executions].[StepsExecutionParallelSlot] ADD CONSTRAINT [FK_StepsExecutionParallelSlot_CurrentlyExecutingStepsExecution_CurrentlyExecutingStepsExecutionId] FOREIGN KEY ([CurrentlyExecutingStepsExecutionId]) REFERENCES [Executions].[CurrentlyExecutingStepsExecution] ([Id]) ON DELETE CASCADE;");
            commandExecutor.ExecuteNonQuery("ALTER TABLE [Executions].[StepsExecutionParallelSlot] ADD CONSTRAINT [FK_StepsExecutionParallelSlot_PlannedExecution<StepExecutionBase>_CurrentExecutionId] FOREIGN KEY ([CurrentExecutionId]) REFERENCES [Executions].[PlannedExecution<StepExecutionBase>] ([Id]) ON DELETE NO ACTION;");
            commandExecutor.ExecuteNonQuery("ALTER TABLE [Executions].[TaskLogState] ADD CONSTRAINT [FK_TaskLogState_ProcessExecutions_ProcessExecutionId] FOREIGN KEY ([ProcessExecutionId]) REFERENCES [Executions].[ProcessExecutions] ([Id]) ON DELETE CASCADE;");
            commandExecutor.ExecuteNonQuery("ALTER TABLE [Executions].[TransientErrorDetectionForActionDispatcherExecution] ADD CONSTRAINT [FK_TransientErrorDetectionForActionDispatcherExecution_GuidanceForActionDispatcherExecution_ExecutionId] FOREIGN KEY ([ExecutionId]) REFERENCES [Executions].[GuidanceForActionDispatcherExecution] ([Id]) ON DELETE CASCADE;");
            // Cascading delete chain: RetentionPolicyExecution removes
            // GuidanceForMachineRetentionExecution, which removes
            // TransientErrorDetectionForMachineRetentionExecution. Together with the
            // StepExecutionBase key, deleting a step clears this whole branch.
            commandExecutor.ExecuteNonQuery("ALTER TABLE [Executions].[TransientErrorDetectionForMachineRetentionExecution] ADD CONSTRAINT [FK_TransientErrorDetectionForMachineRetentionExecution_GuidanceForMachineRetentionExecution_ExecutionId] FOREIGN KEY ([ExecutionId]) REFERENCES [Executions].[GuidanceForMachineRetentionExecution] ([Id]) ON DELETE CASCADE;");
            // Last of the keys to ProcessExecutions. With it, each table that received a
            // non-nullable ProcessExecutionId above references ProcessExecutions with ON DELETE
            // CASCADE.
            commandExecutor.ExecuteNonQuery("ALTER TABLE [Executions].[UpdateMachinesInDeploymentExecution] ADD CONSTRAINT [FK_UpdateMachinesInDeploymentExecution_ProcessExecutions_ProcessExecutionId] FOREIGN KEY ([ProcessExecutionId]) REFERENCES [Executions].[ProcessExecutions] ([Id]) ON DELETE CASCADE;");
        }
    }
}
