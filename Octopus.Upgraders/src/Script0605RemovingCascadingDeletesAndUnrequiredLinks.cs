/*
 * Cancels active V2Resilient server tasks, deletes every row of the Executions tables, then
 * rebuilds the foreign keys between those tables. UpgradeSql first calls DeleteExistingExecutions
 * while the old foreign keys still exist. Those deletes go from referencing tables to referenced
 * ones. The method then drops the foreign keys and removes the indexes and columns of links that
 * go away. Next it adds and backfills columns for links whose direction is reversed. Last it
 * re-creates the kept foreign keys with no ON DELETE clause. UpgradeExportSet changes nothing.
 */
using DbUp.Engine.Output;
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;

namespace Octopus.Upgraders.UpgradeScripts
{
    /// <summary>
    /// Keeps no fields; all of its work is SQL sent through the executor handed to UpgradeSql, so
    /// each run depends only on the database it finds.
    /// </summary>
    public class Script0605RemovingCascadingDeletesAndUnrequiredLinks : UpgradeScript
    {
        /// <summary>
        /// Leaves the export set as it is; the schema and row changes below act on the database
        /// alone.
        /// </summary>
        public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
        {
        }

        /// <summary>
        /// Sends each statement through commandExecutor one call at a time, in the order the schema
        /// needs: rows are deleted first, foreign keys are dropped before the indexes and columns
        /// they rely on, columns are changed before new indexes are built on them, and foreign keys
        /// come back last. If a call throws, none of the later statements run.
        /// </summary>
        public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
        {
            // Runs while the old foreign keys are still in place, so its deletes must respect
            // them. It also leaves the Executions tables empty, which later NOT NULL changes such
            // as CurrentlyExecutingStepsExecution.ProcessExecutionId depend on, since no backfill
            // precedes them.
            DeleteExistingExecutions(commandExecutor);
            
            // Remove foreign keys
            commandExecutor.ExecuteNonQuery("ALTER TABLE [Executions].[AcquisitionTaskPlanExecution] DROP CONSTRAINT [FK_AcquisitionTaskPlanExecution_StepExecutionBase_PackageAcquisitionExecutionId];");
            // These foreign keys are dropped in one pass, before any index or column change,
            // because SQL Server refuses to drop or alter a column that a foreign key still uses.
            // Names follow FK_<table>_<referenced table>_<column>, and the same names are reused
            // where a key is re-added below.
            commandExecutor.ExecuteNonQuery("ALTER TABLE [Executions].[ActionExecution] DROP CONSTRAINT [FK_ActionExecution_MachineExecution_MachineExecutionId];");
            commandExecutor.ExecuteNonQuery("ALTER TABLE [Executions].[ActionExecution] DROP CONSTRAINT [FK_ActionExecution_TransientErrorDetectionForActionDispatcherExecution_TransientErrorDetectionExecutionId];");
            commandExecutor.ExecuteNonQuery("ALTER TABLE [Executions].[ActionExecutorExecution] DROP CONSTRAINT [FK_ActionExecutorExecution_BaseCalamariCommandExecution_CalamariCommandExecutionId];");
            // ActionResumptionExecution.GuidanceExecutionId loses this key and, further down, its
            // index, and neither comes back; the link is carried instead by the new
            // GuidanceForActionResumptionExecution.ExecutionId, which points the other way.
            commandExecutor.ExecuteNonQuery("ALTER TABLE [Executions].[ActionResumptionExecution] DROP CONSTRAINT [FK_ActionResumptionExecution_GuidanceForActionResumptionExecution_GuidanceExecutionId];");
            commandExecutor.ExecuteNonQuery("ALTER TABLE [Executions].[ActionRetryExecution] DROP CONSTRAINT [FK_ActionRetryExecution_BaseActionTimeoutExecution_ActionTimeoutExecutionId];");
            commandExecutor.ExecuteNonQuery("ALTER TABLE [Executions].[ActionRetryExecution] DROP CONSTRAINT [FK_ActionRetryExecution_BaseDelayExecution_DelayExecutionId];");
            commandExecutor.ExecuteNonQuery("ALTER TABLE [Executions].[BaseActionTimeoutExecution] DROP CONSTRAINT [FK_BaseActionTimeoutExecution_ActionExecutorExecution_ActionExecutorExecutionId];");
            commandExecutor.ExecuteNonQuery("ALTER TABLE [Executions].[BaseCalamariCommandExecution] DROP CONSTRAINT [FK_BaseCalamariCommandExecution_CalamariExecution_CalamariExecutionId];");
            // BaseDelayExecution.StepExecutionId is dropped as a column later, so this key has no
            // counterpart among the re-added constraints.
            commandExecutor.ExecuteNonQuery("ALTER TABLE [Executions].[BaseDelayExecution] DROP CONSTRAINT [FK_BaseDelayExecution_StepExecutionBase_StepExecutionId];");
            commandExecutor.ExecuteNonQuery("ALTER TABLE [Executions].[BaseDispatcherExecution] DROP CONSTRAINT [FK_BaseDispatcherExecution_BaseWorkerLeasingExecution_WorkerLeasingExecutionId];");
            commandExecutor.ExecuteNonQuery("ALTER TABLE [Executions].[BaseDispatcherExecution] DROP CONSTRAINT [FK_BaseDispatcherExecution_BaseWorkerReleasingExecution_WorkerReleasingExecutionId];");
            commandExecutor.ExecuteNonQuery("ALTER TABLE [Executions].[BaseDispatcherExecution] DROP CONSTRAINT [FK_BaseDispatcherExecution_GuidanceForNewActionDispatcherExecution_GuidanceForNewActionDispatcherExecutionId];");
            commandExecutor.ExecuteNonQuery("ALTER TABLE [Executions].[BaseDispatcherExecution] DROP CONSTRAINT [FK_BaseDispatcherExecution_KnownExecutionError_ErrorDetectedId];");
            // This link to ProcessExecutions is not re-added, nor are those from
            // BaseInterruptionExecution, BaseWorkerLeasingExecution, BaseWorkerReleasingExecution,
            // CalamariExecution, HealthCheckExecution, ParallelMachineExecution, StepExecutionBase
            // and UpdateMachinesInDeploymentExecution; their ProcessExecutionId columns stay, but
            // no foreign key checks them afterwards.
            commandExecutor.ExecuteNonQuery("ALTER TABLE [Executions].[BaseDispatcherExecution] DROP CONSTRAINT [FK_BaseDispatcherExecution_ProcessExecutions_ProcessExecutionId];");
            commandExecutor.ExecuteNonQuery("ALTER TABLE [Executions].[BaseDispatcherExecution] DROP CONSTRAINT [FK_BaseDispatcherExecution_ServerActionHandlerExecution_ServerActionHandlerExecutionId];");
            commandExecutor.ExecuteNonQuery("ALTER TABLE [Executions].[BaseInterruptionExecution] DROP CONSTRAINT [FK_BaseInterruptionExecution_KnownExecutionError_ExecutionErrorId];");
            commandExecutor.ExecuteNonQuery("ALTER TABLE [Executions].[BaseInterruptionExecution] DROP CONSTRAINT [FK_BaseInterruptionExecution_ProcessExecutions_ProcessExecutionId];");
            commandExecutor.ExecuteNonQuery("ALTER TABLE [Executions].[BaseScriptOutputActionExecution] DROP CONSTRAINT [FK_BaseScriptOutputActionExecution_StepExecutionBase_StepExecutionId];");
            commandExecutor.ExecuteNonQuery("ALTER TABLE [Executions].[BaseWorkerLeasingExecution] DROP CONSTRAINT [FK_BaseWorkerLeasingExecution_ProcessExecutions_ProcessExecutionId];");
            commandExecutor.ExecuteNonQuery("ALTER TABLE [Executions].[BaseWorkerReleasingExecution] DROP CONSTRAINT [FK_BaseWorkerReleasingExecution_ProcessExecutions_ProcessExecutionId];");
            commandExecutor.ExecuteNonQuery("ALTER TABLE [Executions].[CalamariExecution] DROP CONSTRAINT [FK_CalamariExecution_KnownExecutionError_ErrorId];");
            // CalamariExecution.ProcessExecutionId gets no foreign key again; later its type
            // becomes nvarchar(max) NOT NULL, which SQL Server cannot use as an index key.
            commandExecutor.ExecuteNonQuery("ALTER TABLE [Executions].[CalamariExecution] DROP CONSTRAINT [FK_CalamariExecution_ProcessExecutions_ProcessExecutionId];");
            commandExecutor.ExecuteNonQuery("ALTER TABLE [Executions].[DeferredActionArgs<WriteEventArgs>] DROP CONSTRAINT [FK_DeferredActionArgs<WriteEventArgs>_SensitiveDataMaskState<WriteEventArgs>_SensitiveDataMaskState<WriteEventArgs>Id];");
            commandExecutor.ExecuteNonQuery("ALTER TABLE [Executions].[DeferredActionArgs<WriteEventArgs>] DROP CONSTRAINT [FK_DeferredActionArgs<WriteEventArgs>_WriteEventArgs_ActionArgsId];");
            commandExecutor.ExecuteNonQuery("ALTER TABLE [Executions].[ExecutionsBaseInterruption] DROP CONSTRAINT [FK_ExecutionsBaseInterruption_ProcessExecutions_ProcessExecutionId];");
            commandExecutor.ExecuteNonQuery("ALTER TABLE [Executions].[GuidanceForActionDispatcherExecution] DROP CONSTRAINT [FK_GuidanceForActionDispatcherExecution_BaseDispatcherExecution_ExecutionId];");
            commandExecutor.ExecuteNonQuery("ALTER TABLE [Executions].[GuidanceForActionDispatcherExecution] DROP CONSTRAINT [FK_GuidanceForActionDispatcherExecution_BaseInterruptionExecution_InterruptionExecutionId];");
            commandExecutor.ExecuteNonQuery("ALTER TABLE [Executions].[GuidanceForActionResumptionExecution] DROP CONSTRAINT [FK_GuidanceForActionResumptionExecution_BaseInterruptionExecution_InterruptionExecutionId];");
            // The resumption guidance used to name its transient error detection through
            // TransientErrorDetectionExecutionId; this link is replaced by
            // TransientErrorDetectionForActionResumptionExecution.ExecutionId pointing back at the
            // guidance, added and filled further down.
            commandExecutor.ExecuteNonQuery("ALTER TABLE [Executions].[GuidanceForActionResumptionExecution] DROP CONSTRAINT [FK_GuidanceForActionResumptionExecution_TransientErrorDetectionForActionResumptionExecution_TransientErrorDetectionExecutionId];");
            commandExecutor.ExecuteNonQuery("ALTER TABLE [Executions].[GuidanceForMachineRetentionExecution] DROP CONSTRAINT [FK_GuidanceForMachineRetentionExecution_BaseInterruptionExecution_InterruptionExecutionId];");
            // The ExecutionId column behind this key is later made a nullable nvarchar(450) with
            // any default removed, and the key is then re-added under the same name, so only the
            // column definition changes.
            commandExecutor.ExecuteNonQuery("ALTER TABLE [Executions].[GuidanceForMachineRetentionExecution] DROP CONSTRAINT [FK_GuidanceForMachineRetentionExecution_RetentionPolicyExecution_ExecutionId];");
            commandExecutor.ExecuteNonQuery("ALTER TABLE [Executions].[GuidanceForNewActionDispatcherExecution] DROP CONSTRAINT [FK_GuidanceForNewActionDispatcherExecution_ActionRetryExecution_ExecutionId];");
            commandExecutor.ExecuteNonQuery("ALTER TABLE [Executions].[GuidanceForNewActionDispatcherExecution] DROP CONSTRAINT [FK_GuidanceForNewActionDispatcherExecution_BaseInterruptionExecution_InterruptionExecutionId];");
            commandExecutor.ExecuteNonQuery("ALTER TABLE [Executions].[HealthCheckExecution] DROP CONSTRAINT [FK_HealthCheckExecution_ProcessExecutions_ProcessExecutionId];");
            commandExecutor.ExecuteNonQuery("ALTER TABLE [Executions].[KnownExecutionError] DROP CONSTRAINT [FK_KnownExecutionError_CurrentlyExecutingStepsExecution_CurrentlyExecutingStepsExecutionId];");
            commandExecutor.ExecuteNonQuery("ALTER TABLE [Executions].[KnownExecutionError] DROP CONSTRAINT [FK_KnownExecutionError_KnownExecutionError_InnerErrorId];");
            commandExecutor.ExecuteNonQuery("ALTER TABLE [Executions].[KnownExecutionError] DROP CONSTRAINT [FK_KnownExecutionError_ParallelMachineExecution_ParallelMachineExecutionId];");
            commandExecutor.ExecuteNonQuery("ALTER TABLE [Executions].[MachineExecution] DROP CONSTRAINT [FK_MachineExecution_StepExecutionBase_StepExecutionId];");
            commandExecutor.ExecuteNonQuery("ALTER TABLE [Executions].[MachineExecutionParallelSlot] DROP CONSTRAINT [FK_MachineExecutionParallelSlot_ParallelMachineExecution_ParallelMachineExecutionId];");
            commandExecutor.ExecuteNonQuery("ALTER TABLE [Executions].[MachineExecutionParallelSlot] DROP CONSTRAINT [FK_MachineExecutionParallelSlot_PlannedExecution<MachineExecution>_CurrentExecutionId];");
            commandExecutor.ExecuteNonQuery("ALTER TABLE [Executions].[MachineRetentionExecution] DROP CONSTRAINT [FK_MachineRetentionExecution_StepExecutionBase_ApplyRetentionStepExecutionId];");
            commandExecutor.ExecuteNonQuery("ALTER TABLE [Executions].[MachineRetentionExecution] DROP CONSTRAINT [FK_MachineRetentionExecution_TransientErrorDetectionForMachineRetentionExecution_TransientErrorDetectionExecutionId];");
            // Not restored. Later the script rebuilds ParallelMachineExecution.ProcessExecutionId
            // in one batch: it drops the column's index and any default, turns NULL values into
            // N'', makes the column nvarchar(450) NOT NULL with default
            // DF_ParallelMachineExecution_ProcessExecutionId of N'', and builds the index again. A
            // row whose ProcessExecutionId was NULL therefore ends with an empty string instead of
            // failing the NOT NULL change.
            commandExecutor.ExecuteNonQuery("ALTER TABLE [Executions].[ParallelMachineExecution] DROP CONSTRAINT [FK_ParallelMachineExecution_ProcessExecutions_ProcessExecutionId];");
            commandExecutor.ExecuteNonQuery("ALTER TABLE [Executions].[PlannedExecution<MachineExecution>] DROP CONSTRAINT [FK_PlannedExecution<MachineExecution>_MachineExecution_WorkItemId];");
            commandExecutor.ExecuteNonQuery("ALTER TABLE [Executions].[PlannedExecution<MachineExecution>] DROP CONSTRAINT [FK_PlannedExecution<MachineExecution>_ParallelMachineExecution_ParallelMachineExecutionId];");
            commandExecutor.ExecuteNonQuery("ALTER TABLE [Executions].[PlannedExecution<StepExecutionBase>] DROP CONSTRAINT [FK_PlannedExecution<StepExecutionBase>_CurrentlyExecutingStepsExecution_CurrentlyExecutingStepsExecutionId];");
            // PlannedExecution<StepExecutionBase>.ErrorId is removed outright further down,
            // together with its index, so this key is not brought back.
            commandExecutor.ExecuteNonQuery("ALTER TABLE [Executions].[PlannedExecution<StepExecutionBase>] DROP CONSTRAINT [FK_PlannedExecution<StepExecutionBase>_KnownExecutionError_ErrorId];");
            commandExecutor.ExecuteNonQuery("ALTER TABLE [Executions].[PlannedExecution<StepExecutionBase>] DROP CONSTRAINT [FK_PlannedExecution<StepExecutionBase>_StepExecutionBase_WorkItemId];");
            // ProcessExecutions.CurrentlyExecutingStepsExecutionId is dropped later; the 1:1 link
            // is then held by CurrentlyExecutingStepsExecution.ProcessExecutionId with a unique
            // index and a new foreign key, so the child names its process instead of the reverse.
            commandExecutor.ExecuteNonQuery("ALTER TABLE [Executions].[ProcessExecutions] DROP CONSTRAINT [FK_ProcessExecutions_CurrentlyExecutingStepsExecution_CurrentlyExecutingStepsExecutionId];");
            commandExecutor.ExecuteNonQuery("ALTER TABLE [Executions].[ResumeCurrentStepsExecution] DROP CONSTRAINT [FK_ResumeCurrentStepsExecution_ProcessExecutions_ProcessExecutionId];");
            commandExecutor.ExecuteNonQuery("ALTER TABLE [Executions].[RetentionPolicyExecution] DROP CONSTRAINT [FK_RetentionPolicyExecution_StepExecutionBase_StepExecutionId];");
            commandExecutor.ExecuteNonQuery("ALTER TABLE [Executions].[ScriptExecution] DROP CONSTRAINT [FK_ScriptExecution_CalamariExecution_CalamariExecutionId];");
            commandExecutor.ExecuteNonQuery("ALTER TABLE [Executions].[ScriptExecution] DROP CONSTRAINT [FK_ScriptExecution_KnownExecutionError_ErrorId];");
            commandExecutor.ExecuteNonQuery("ALTER TABLE [Executions].[ServerActionHandlerExecution] DROP CONSTRAINT [FK_ServerActionHandlerExecution_BaseInterruptionCreationExecution_InterruptionCreationExecutionId];");
            commandExecutor.ExecuteNonQuery("ALTER TABLE [Executions].[ServerActionHandlerExecution] DROP CONSTRAINT [FK_ServerActionHandlerExecution_BaseWaitForInterruptionExecution_WaitForInterruptionExecutionId];");
            commandExecutor.ExecuteNonQuery("ALTER TABLE [Executions].[ServerActionHandlerExecution] DROP CONSTRAINT [FK_ServerActionHandlerExecution_HealthCheckExecution_HealthCheckExecutionId];");
            commandExecutor.ExecuteNonQuery("ALTER TABLE [Executions].[ServerActionHandlerExecution] DROP CONSTRAINT [FK_ServerActionHandlerExecution_UpdateMachinesInDeploymentExecution_UpdateMachinesInDeploymentExecutionId];");
            commandExecutor.ExecuteNonQuery("ALTER TABLE [Executions].[ServiceMessage] DROP CONSTRAINT [FK_ServiceMessage_ScriptExecution_ScriptExecutionId];");
            commandExecutor.ExecuteNonQuery("ALTER TABLE [Executions].[ServiceMessageProperty] DROP CONSTRAINT [FK_ServiceMessageProperty_ServiceMessage_ServiceMessageId];");
            // StepExecutionBase keeps its keys to KnownExecutionError and
            // ParallelMachineExecution, which are re-added below, while its key to
            // ProcessExecutions two statements down is not.
            commandExecutor.ExecuteNonQuery("ALTER TABLE [Executions].[StepExecutionBase] DROP CONSTRAINT [FK_StepExecutionBase_KnownExecutionError_ErrorId];");
            commandExecutor.ExecuteNonQuery("ALTER TABLE [Executions].[StepExecutionBase] DROP CONSTRAINT [FK_StepExecutionBase_ParallelMachineExecution_ParallelMachineExecutionId];");
            commandExecutor.ExecuteNonQuery("ALTER TABLE [Executions].[StepExecutionBase] DROP CONSTRAINT [FK_StepExecutionBase_ProcessExecutions_ProcessExecutionId];");
            commandExecutor.ExecuteNonQuery("ALTER TABLE [Executions].[StepsExecutionParallelSlot] DROP CONSTRAINT [FK_StepsExecutionParallelSlot_CurrentlyExecutingStepsExecution_CurrentlyExecutingStepsExecutionId];");
            commandExecutor.ExecuteNonQuery("ALTER TABLE [Executions].[StepsExecutionParallelSlot] DROP CONSTRAINT [FK_StepsExecutionParallelSlot_PlannedExecution<StepExecutionBase>_CurrentExecutionId];");
            commandExecutor.ExecuteNonQuery("ALTER TABLE [Executions].[TaskLogState] DROP CONSTRAINT [FK_TaskLogState_ProcessExecutions_ProcessExecutionId];");
            commandExecutor.ExecuteNonQuery("ALTER TABLE [Executions].[TransientErrorDetectionForActionDispatcherExecution] DROP CONSTRAINT [FK_TransientErrorDetectionForActionDispatcherExecution_GuidanceForActionDispatcherExecution_ExecutionId];");
            commandExecutor.ExecuteNonQuery("ALTER TABLE [Executions].[TransientErrorDetectionForActionResumptionExecution] DROP CONSTRAINT [FK_TransientErrorDetectionForActionResumptionExecution_ResumeCurrentStepsExecution_ResumeCurrentStepsExecutionId];");
            commandExecutor.ExecuteNonQuery("ALTER TABLE [Executions].[TransientErrorDetectionForMachineRetentionExecution] DROP CONSTRAINT [FK_TransientErrorDetectionForMachineRetentionExecution_GuidanceForMachineRetentionExecution_ExecutionId];");
            commandExecutor.ExecuteNonQuery("ALTER TABLE [Executions].[UpdateMachinesInDeploymentExecution] DROP CONSTRAINT [FK_UpdateMachinesInDeploymentExecution_ProcessExecutions_ProcessExecutionId];");

            // Remove Required links (indexes created due to their previous required nature)
            commandExecutor.ExecuteNonQuery("DROP INDEX [IX_RetentionPolicyExecution_StepExecutionId] ON [Executions].[RetentionPolicyExecution];");
            // Each of these indexes covers a column that is dropped or retyped below, or whose
            // link is not kept; SQL Server will not drop or alter a column while an index includes
            // it, so the index must go first.
            commandExecutor.ExecuteNonQuery("DROP INDEX [IX_ProcessExecutions_CurrentlyExecutingStepsExecutionId] ON [Executions].[ProcessExecutions];");
            commandExecutor.ExecuteNonQuery("DROP INDEX [IX_PlannedExecution<StepExecutionBase>_ErrorId] ON [Executions].[PlannedExecution<StepExecutionBase>];");
            commandExecutor.ExecuteNonQuery("DROP INDEX [IX_MachineExecution_StepExecutionId] ON [Executions].[MachineExecution];");
            // Goes with the reversed resumption link and is not recreated; the reversed link gets
            // its own index, IX_TransientErrorDetectionForActionResumptionExecution_ExecutionId,
            // further down.
            commandExecutor.ExecuteNonQuery("DROP INDEX [IX_GuidanceForActionResumptionExecution_TransientErrorDetectionExecutionId] ON [Executions].[GuidanceForActionResumptionExecution];");
            // Dropped because CalamariExecution.ProcessExecutionId later becomes nvarchar(max), a
            // type SQL Server does not accept as an index key, so this index is not rebuilt.
            commandExecutor.ExecuteNonQuery("DROP INDEX [IX_CalamariExecution_ProcessExecutionId] ON [Executions].[CalamariExecution];");
            commandExecutor.ExecuteNonQuery("DROP INDEX [IX_BaseScriptOutputActionExecution_StepExecutionId] ON [Executions].[BaseScriptOutputActionExecution];");
            commandExecutor.ExecuteNonQuery("DROP INDEX [IX_BaseDelayExecution_StepExecutionId] ON [Executions].[BaseDelayExecution];");
            // GuidanceExecutionId stays on ActionResumptionExecution but loses its index here,
            // matching the loss of its foreign key above.
            commandExecutor.ExecuteNonQuery("DROP INDEX [IX_ActionResumptionExecution_GuidanceExecutionId] ON [Executions].[ActionResumptionExecution];");
            
            // Drops a column in three steps in one batch: find the name of any default constraint
            // on it via sys.default_constraints joined to sys.columns, drop that constraint
            // through dynamic SQL because ALTER TABLE needs the name as a literal identifier, then
            // drop the column, which SQL Server refuses while a default is bound to it. If the
            // default were named DF_X, @var0 holds DF_X and EXEC runs DROP CONSTRAINT [DF_X]; with
            // no default, @var0 stays NULL and the EXEC is skipped.
            commandExecutor.ExecuteNonQuery("DECLARE @var0 sysname;\nSELECT @var0 = [d].[name]\nFROM [sys].[default_constraints] [d]\nINNER JOIN [sys].[columns] [c] ON [d].[parent_column_id] = [c].[column_id] AND [d].[parent_object_id] = [c].[object_id]\nWHERE ([d].[parent_object_id] = OBJECT_ID(N'[Executions].[RetentionPolicyExecution]') AND [c].[name] = N'StepExecutionId');\nIF @var0 IS NOT NULL EXEC(N'ALTER TABLE [Executions].[RetentionPolicyExecution] DROP CONSTRAINT [' + @var0 + '];');\nALTER TABLE [Executions].[RetentionPolicyExecution] DROP COLUMN [StepExecutionId];");
            // Removes the process side of the old 1:1 with CurrentlyExecutingStepsExecution; its
            // foreign key and index were dropped above, which this DROP COLUMN needs.
            commandExecutor.ExecuteNonQuery("DECLARE @var1 sysname;\nSELECT @var1 = [d].[name]\nFROM [sys].[default_constraints] [d]\nINNER JOIN [sys].[columns] [c] ON [d].[parent_column_id] = [c].[column_id] AND [d].[parent_object_id] = [c].[object_id]\nWHERE ([d].[parent_object_id] = OBJECT_ID(N'[Executions].[ProcessExecutions]') AND [c].[name] = N'CurrentlyExecutingStepsExecutionId');\nIF @var1 IS NOT NULL EXEC(N'ALTER TABLE [Executions].[ProcessExecutions] DROP CONSTRAINT [' + @var1 + '];');\nALTER TABLE [Executions].[ProcessExecutions] DROP COLUMN [CurrentlyExecutingStepsExecutionId];");
            // The table name is bracketed in both OBJECT_ID and ALTER TABLE because < and > are
            // not allowed in an unquoted identifier.
            commandExecutor.ExecuteNonQuery("DECLARE @var2 sysname;\nSELECT @var2 = [d].[name]\nFROM [sys].[default_constraints] [d]\nINNER JOIN [sys].[columns] [c] ON [d].[parent_column_id] = [c].[column_id] AND [d].[parent_object_id] = [c].[object_id]\nWHERE ([d].[parent_object_id] = OBJECT_ID(N'[Executions].[PlannedExecution<StepExecutionBase>]') AND [c].[name] = N'ErrorId');\nIF @var2 IS NOT NULL EXEC(N'ALTER TABLE [Executions].[PlannedExecution<StepExecutionBase>] DROP CONSTRAINT [' + @var2 + '];');\nALTER TABLE [Executions].[PlannedExecution<StepExecutionBase>] DROP COLUMN [ErrorId];");
            // Drops MachineExecution.StepExecutionId after its key and index were removed above;
            // no replacement column is added.
            commandExecutor.ExecuteNonQuery("DECLARE @var3 sysname;\nSELECT @var3 = [d].[name]\nFROM [sys].[default_constraints] [d]\nINNER JOIN [sys].[columns] [c] ON [d].[parent_column_id] = [c].[column_id] AND [d].[parent_object_id] = [c].[object_id]\nWHERE ([d].[parent_object_id] = OBJECT_ID(N'[Executions].[MachineExecution]') AND [c].[name] = N'StepExecutionId');\nIF @var3 IS NOT NULL EXEC(N'ALTER TABLE [Executions].[MachineExecution] DROP CONSTRAINT [' + @var3 + '];');\nALTER TABLE [Executions].[MachineExecution] DROP COLUMN [StepExecutionId];");
            // BaseScriptOutputActionExecution.StepExecutionId goes the same way, with no new link
            // created for it.
            commandExecutor.ExecuteNonQuery("DECLARE @var4 sysname;\nSELECT @var4 = [d].[name]\nFROM [sys].[default_constraints] [d]\nINNER JOIN [sys].[columns] [c] ON [d].[parent_column_id] = [c].[column_id] AND [d].[parent_object_id] = [c].[object_id]\nWHERE ([d].[parent_object_id] = OBJECT_ID(N'[Executions].[BaseScriptOutputActionExecution]') AND [c].[name] = N'StepExecutionId');\nIF @var4 IS NOT NULL EXEC(N'ALTER TABLE [Executions].[BaseScriptOutputActionExecution] DROP CONSTRAINT [' + @var4 + '];');\nALTER TABLE [Executions].[BaseScriptOutputActionExecution] DROP COLUMN [StepExecutionId];");
            // BaseDelayExecution keeps only its incoming link from
            // ActionRetryExecution.DelayExecutionId, which is re-added below.
            commandExecutor.ExecuteNonQuery("DECLARE @var5 sysname;\nSELECT @var5 = [d].[name]\nFROM [sys].[default_constraints] [d]\nINNER JOIN [sys].[columns] [c] ON [d].[parent_column_id] = [c].[column_id] AND [d].[parent_object_id] = [c].[object_id]\nWHERE ([d].[parent_object_id] = OBJECT_ID(N'[Executions].[BaseDelayExecution]') AND [c].[name] = N'StepExecutionId');\nIF @var5 IS NOT NULL EXEC(N'ALTER TABLE [Executions].[BaseDelayExecution] DROP CONSTRAINT [' + @var5 + '];');\nALTER TABLE [Executions].[BaseDelayExecution] DROP COLUMN [StepExecutionId];");

            // Remove Unrequired links (backwards)

            commandExecutor.ExecuteNonQuery("DECLARE @var6 sysname;\nSELECT @var6 = [d].[name]\nFROM [sys].[default_constraints] [d]\nINNER JOIN [sys].[columns] [c] ON [d].[parent_column_id] = [c].[column_id] AND [d].[parent_object_id] = [c].[object_id]\nWHERE ([d].[parent_object_id] = OBJECT_ID(N'[Executions].[TransientErrorDetectionForMachineRetentionExecution]') AND [c].[name] = N'ExecutionId');\nIF @var6 IS NOT NULL EXEC(N'ALTER TABLE [Executions].[TransientErrorDetectionForMachineRetentionExecution] DROP CONSTRAINT [' + @var6 + '];');\nALTER TABLE [Executions].[TransientErrorDetectionForMachineRetentionExecution] ALTER COLUMN [ExecutionId] uniqueidentifier NULL;");
            // The statement above made
            // TransientErrorDetectionForMachineRetentionExecution.ExecutionId a nullable
            // uniqueidentifier after dropping any default; this one adds a column of the same type
            // to the action-resumption detection table to carry the reversed link to its guidance.
            commandExecutor.ExecuteNonQuery("ALTER TABLE [Executions].[TransientErrorDetectionForActionResumptionExecution] ADD [ExecutionId] uniqueidentifier NULL;");
            // Backfills the reversed link: each detection row takes the Id of the guidance row
            // whose TransientErrorDetectionExecutionId named it. For example, guidance G with
            // TransientErrorDetectionExecutionId = T sets ExecutionId = G on detection T, while a
            // detection no guidance names keeps NULL. This runs before the index and foreign key
            // on ExecutionId are created. If several guidance rows name one detection, UPDATE ...
            // FROM picks one of them in no defined order.
            commandExecutor.ExecuteNonQuery("update t set t.[ExecutionId] = g.Id\nfrom [Executions].[TransientErrorDetectionForActionResumptionExecution] as t \ninner join [Executions].[GuidanceForActionResumptionExecution] as g on t.Id = g.TransientErrorDetectionExecutionId");
            
            // - 1:many between ProcessExecutions and ParallelMachineExecution
            commandExecutor.ExecuteNonQuery("DROP INDEX [IX_ParallelMachineExecution_ProcessExecutionId] ON [Executions].[ParallelMachineExecution];\nDECLARE @var7 sysname;\nSELECT @var7 = [d].[name]\nFROM [sys].[default_constraints] [d]\nINNER JOIN [sys].[columns] [c] ON [d].[parent_column_id] = [c].[column_id] AND [d].[parent_object_id] = [c].[object_id]\nWHERE ([d].[parent_object_id] = OBJECT_ID(N'[Executions].[ParallelMachineExecution]') AND [c].[name] = N'ProcessExecutionId');\nIF @var7 IS NOT NULL EXEC(N'ALTER TABLE [Executions].[ParallelMachineExecution] DROP CONSTRAINT [' + @var7 + '];');\nUPDATE [Executions].[ParallelMachineExecution] SET [ProcessExecutionId] = N'' WHERE [ProcessExecutionId] IS NULL;\nALTER TABLE [Executions].[ParallelMachineExecution] ALTER COLUMN [ProcessExecutionId] nvarchar(450) NOT NULL;\nALTER TABLE [Executions].[ParallelMachineExecution] ADD CONSTRAINT DF_ParallelMachineExecution_ProcessExecutionId DEFAULT N'' FOR [ProcessExecutionId];\nCREATE INDEX [IX_ParallelMachineExecution_ProcessExecutionId] ON [Executions].[ParallelMachineExecution] ([ProcessExecutionId]);");

            // - Old 1:1 from GuidanceForActionResumptionExecution to ActionResumptionExecution the new direction is 1:1 ActionResumptionExecution to GuidanceForActionResumptionExecution thus having a FK on the ActionResumptionExecution table.
            commandExecutor.ExecuteNonQuery("DECLARE @var8 sysname;\nSELECT @var8 = [d].[name]\nFROM [sys].[default_constraints] [d]\nINNER JOIN [sys].[columns] [c] ON [d].[parent_column_id] = [c].[column_id] AND [d].[parent_object_id] = [c].[object_id]\nWHERE ([d].[parent_object_id] = OBJECT_ID(N'[Executions].[GuidanceForMachineRetentionExecution]') AND [c].[name] = N'ExecutionId');\nIF @var8 IS NOT NULL EXEC(N'ALTER TABLE [Executions].[GuidanceForMachineRetentionExecution] DROP CONSTRAINT [' + @var8 + '];');\nALTER TABLE [Executions].[GuidanceForMachineRetentionExecution] ALTER COLUMN [ExecutionId] nvarchar(450) NULL;");
            // Adds the reversed resumption link: the guidance row will name the
            // ActionResumptionExecution that used to name it. The nvarchar(450) length keeps the
            // column usable as an index key for
            // IX_GuidanceForActionResumptionExecution_ExecutionId below.
            commandExecutor.ExecuteNonQuery("ALTER TABLE [Executions].[GuidanceForActionResumptionExecution] ADD [ExecutionId] nvarchar(450) NULL;");
            // Copies the old link across: for ActionResumptionExecution A with GuidanceExecutionId
            // = G, guidance G gets ExecutionId = A. Guidance rows that no resumption names keep
            // NULL, and if two resumptions name the same guidance, either one may win.
            commandExecutor.ExecuteNonQuery("update g set g.[ExecutionId] = a.Id\nfrom [Executions].[GuidanceForActionResumptionExecution] as g \ninner join [Executions].[ActionResumptionExecution] as a on g.Id = a.GuidanceExecutionId");
            
            // - 1:1 CurrentlyExecutingStepsExecution to Process
            commandExecutor.ExecuteNonQuery("DECLARE @var9 sysname;\nSELECT @var9 = [d].[name]\nFROM [sys].[default_constraints] [d]\nINNER JOIN [sys].[columns] [c] ON [d].[parent_column_id] = [c].[column_id] AND [d].[parent_object_id] = [c].[object_id]\nWHERE ([d].[parent_object_id] = OBJECT_ID(N'[Executions].[CurrentlyExecutingStepsExecution]') AND [c].[name] = N'ProcessExecutionId');\nIF @var9 IS NOT NULL EXEC(N'ALTER TABLE [Executions].[CurrentlyExecutingStepsExecution] DROP CONSTRAINT [' + @var9 + '];');\nALTER TABLE [Executions].[CurrentlyExecutingStepsExecution] ALTER COLUMN [ProcessExecutionId] nvarchar(450) NOT NULL;");
            
            // - 1:1 CalamariExecution to Process
            commandExecutor.ExecuteNonQuery("DECLARE @var10 sysname;\nSELECT @var10 = [d].[name]\nFROM [sys].[default_constraints] [d]\nINNER JOIN [sys].[columns] [c] ON [d].[parent_column_id] = [c].[column_id] AND [d].[parent_object_id] = [c].[object_id]\nWHERE ([d].[parent_object_id] = OBJECT_ID(N'[Executions].[CalamariExecution]') AND [c].[name] = N'ProcessExecutionId');\nIF @var10 IS NOT NULL EXEC(N'ALTER TABLE [Executions].[CalamariExecution] DROP CONSTRAINT [' + @var10 + '];');\nALTER TABLE [Executions].[CalamariExecution] ALTER COLUMN [ProcessExecutionId] nvarchar(max) NOT NULL;");
            
            // Create new links (indexes created to be able to handle required or not required)
            commandExecutor.ExecuteNonQuery("CREATE INDEX [IX_TransientErrorDetectionForActionResumptionExecution_ExecutionId] ON [Executions].[TransientErrorDetectionForActionResumptionExecution] ([ExecutionId]);");
            // A non-unique index on the new guidance link, built after the backfill above; the
            // statement before it indexes the reversed detection link the same way.
            commandExecutor.ExecuteNonQuery("CREATE INDEX [IX_GuidanceForActionResumptionExecution_ExecutionId] ON [Executions].[GuidanceForActionResumptionExecution] ([ExecutionId]);");
            // Unique, so each process has at most one CurrentlyExecutingStepsExecution, which
            // keeps the link 1:1 now that ProcessExecutions no longer holds the id. Earlier in
            // this method ProcessExecutionId became nvarchar(450) NOT NULL with no backfill; that
            // change and this index both rely on DeleteExistingExecutions having emptied the
            // table.
            commandExecutor.ExecuteNonQuery("CREATE UNIQUE INDEX [IX_CurrentlyExecutingStepsExecution_ProcessExecutionId] ON [Executions].[CurrentlyExecutingStepsExecution] ([ProcessExecutionId]);");
            
            // Add foreign key constraints back to the database
            commandExecutor.ExecuteNonQuery("ALTER TABLE [Executions].[AcquisitionTaskPlanExecution] ADD CONSTRAINT [FK_AcquisitionTaskPlanExecution_StepExecutionBase_PackageAcquisitionExecutionId] FOREIGN KEY ([PackageAcquisitionExecutionId]) REFERENCES [Executions].[StepExecutionBase] ([Id]);");
            // None of the re-added keys has an ON DELETE clause, so SQL Server applies NO ACTION:
            // deleting a row another row still references fails, and referencing rows must be
            // deleted first. ADD CONSTRAINT checks existing rows by default, so a row pointing at
            // a missing parent would stop the script at that statement.
            commandExecutor.ExecuteNonQuery("ALTER TABLE [Executions].[ActionExecution] ADD CONSTRAINT [FK_ActionExecution_MachineExecution_MachineExecutionId] FOREIGN KEY ([MachineExecutionId]) REFERENCES [Executions].[MachineExecution] ([Id]);");
            commandExecutor.ExecuteNonQuery("ALTER TABLE [Executions].[ActionExecution] ADD CONSTRAINT [FK_ActionExecution_TransientErrorDetectionForActionDispatcherExecution_TransientErrorDetectionExecutionId] FOREIGN KEY ([TransientErrorDetectionExecutionId]) REFERENCES [Executions].[TransientErrorDetectionForActionDispatcherExecution] ([Id]);");
            commandExecutor.ExecuteNonQuery("ALTER TABLE [Executions].[ActionExecutorExecution] ADD CONSTRAINT [FK_ActionExecutorExecution_BaseCalamariCommandExecution_CalamariCommandExecutionId] FOREIGN KEY ([CalamariCommandExecutionId]) REFERENCES [Executions].[BaseCalamariCommandExecution] ([Id]);");
            commandExecutor.ExecuteNonQuery("ALTER TABLE [Executions].[ActionRetryExecution] ADD CONSTRAINT [FK_ActionRetryExecution_BaseActionTimeoutExecution_ActionTimeoutExecutionId] FOREIGN KEY ([ActionTimeoutExecutionId]) REFERENCES [Executions].[BaseActionTimeoutExecution] ([Id]);");
            commandExecutor.ExecuteNonQuery("ALTER TABLE [Executions].[ActionRetryExecution] ADD CONSTRAINT [FK_ActionRetryExecution_BaseDelayExecution_DelayExecutionId] FOREIGN KEY ([DelayExecutionId]) REFERENCES [Executions].[BaseDelayExecution] ([Id]);");
            commandExecutor.ExecuteNonQuery("ALTER TABLE [Executions].[BaseActionTimeoutExecution] ADD CONSTRAINT [FK_BaseActionTimeoutExecution_ActionExecutorExecution_ActionExecutorExecutionId] FOREIGN KEY ([ActionExecutorExecutionId]) REFERENCES [Executions].[ActionExecutorExecution] ([Id]);");
            commandExecutor.ExecuteNonQuery("ALTER TABLE [Executions].[BaseCalamariCommandExecution] ADD CONSTRAINT [FK_BaseCalamariCommandExecution_CalamariExecution_CalamariExecutionId] FOREIGN KEY ([CalamariExecutionId]) REFERENCES [Executions].[CalamariExecution] ([Id]);");
            commandExecutor.ExecuteNonQuery("ALTER TABLE [Executions].[BaseDispatcherExecution] ADD CONSTRAINT [FK_BaseDispatcherExecution_BaseWorkerLeasingExecution_WorkerLeasingExecutionId] FOREIGN KEY ([WorkerLeasingExecutionId]) REFERENCES [Executions].[BaseWorkerLeasingExecution] ([Id]);");
            commandExecutor.ExecuteNonQuery("ALTER TABLE [Executions].[BaseDispatcherExecution] ADD CONSTRAINT [FK_BaseDispatcherExecution_BaseWorkerReleasingExecution_WorkerReleasingExecutionId] FOREIGN KEY ([WorkerReleasingExecutionId]) REFERENCES [Executions].[BaseWorkerReleasingExecution] ([Id]);");
            commandExecutor.ExecuteNonQuery("ALTER TABLE [Executions].[BaseDispatcherExecution] ADD CONSTRAINT [FK_BaseDispatcherExecution_GuidanceForNewActionDispatcherExecution_GuidanceForNewActionDispatcherExecutionId] FOREIGN KEY ([GuidanceForNewActionDispatcherExecutionId]) REFERENCES [Executions].[GuidanceForNewActionDispatcherExecution] ([Id]);");
            commandExecutor.ExecuteNonQuery("ALTER TABLE [Executions].[BaseDispatcherExecution] ADD CONSTRAINT [FK_BaseDispatcherExecution_KnownExecutionError_ErrorDetectedId] FOREIGN KEY ([ErrorDetectedId]) REFERENCES [Executions].[KnownExecutionError] ([Id]);");
            commandExecutor.ExecuteNonQuery("ALTER TABLE [Executions].[BaseDispatcherExecution] ADD CONSTRAINT [FK_BaseDispatcherExecution_ServerActionHandlerExecution_ServerActionHandlerExecutionId] FOREIGN KEY ([ServerActionHandlerExecutionId]) REFERENCES [Executions].[ServerActionHandlerExecution] ([Id]);");
            commandExecutor.ExecuteNonQuery("ALTER TABLE [Executions].[BaseInterruptionExecution] ADD CONSTRAINT [FK_BaseInterruptionExecution_KnownExecutionError_ExecutionErrorId] FOREIGN KEY ([ExecutionErrorId]) REFERENCES [Executions].[KnownExecutionError] ([Id]);");
            commandExecutor.ExecuteNonQuery("ALTER TABLE [Executions].[CalamariExecution] ADD CONSTRAINT [FK_CalamariExecution_KnownExecutionError_ErrorId] FOREIGN KEY ([ErrorId]) REFERENCES [Executions].[KnownExecutionError] ([Id]);");
            // New key for the reversed 1:1: CurrentlyExecutingStepsExecution.ProcessExecutionId
            // must name an existing process, and with the unique index above, a process has at
            // most one such row.
            commandExecutor.ExecuteNonQuery("ALTER TABLE [Executions].[CurrentlyExecutingStepsExecution] ADD CONSTRAINT [FK_CurrentlyExecutingStepsExecution_ProcessExecutions_ProcessExecutionId] FOREIGN KEY ([ProcessExecutionId]) REFERENCES [Executions].[ProcessExecutions] ([Id]);");
            commandExecutor.ExecuteNonQuery("ALTER TABLE [Executions].[DeferredActionArgs<WriteEventArgs>] ADD CONSTRAINT [FK_DeferredActionArgs<WriteEventArgs>_SensitiveDataMaskState<WriteEventArgs>_SensitiveDataMaskState<WriteEventArgs>Id] FOREIGN KEY ([SensitiveDataMaskState<WriteEventArgs>Id]) REFERENCES [Executions].[SensitiveDataMaskState<WriteEventArgs>] ([Id]);");
            commandExecutor.ExecuteNonQuery("ALTER TABLE [Executions].[DeferredActionArgs<WriteEventArgs>] ADD CONSTRAINT [FK_DeferredActionArgs<WriteEventArgs>_WriteEventArgs_ActionArgsId] FOREIGN KEY ([ActionArgsId]) REFERENCES [Executions].[WriteEventArgs] ([Id]);");
            commandExecutor.ExecuteNonQuery("ALTER TABLE [Executions].[ExecutionsBaseInterruption] ADD CONSTRAINT [FK_ExecutionsBaseInterruption_ProcessExecutions_ProcessExecutionId] FOREIGN KEY ([ProcessExecutionId]) REFERENCES [Executions].[ProcessExecutions] ([Id]);");
            commandExecutor.ExecuteNonQuery("ALTER TABLE [Executions].[GuidanceForActionDispatcherExecution] ADD CONSTRAINT [FK_GuidanceForActionDispatcherExecution_BaseDispatcherExecution_ExecutionId] FOREIGN KEY ([ExecutionId]) REFERENCES [Executions].[BaseDispatcherExecution] ([Id]);");
            commandExecutor.ExecuteNonQuery("ALTER TABLE [Executions].[GuidanceForActionDispatcherExecution] ADD CONSTRAINT [FK_GuidanceForActionDispatcherExecution_BaseInterruptionExecution_InterruptionExecutionId] FOREIGN KEY ([InterruptionExecutionId]) REFERENCES [Executions].[BaseInterruptionExecution] ([Id]);");
            // Replaces the old ActionResumptionExecution.GuidanceExecutionId key with one on the
            // guidance side, backed by the column added and filled above; NULL values pass
            // unchecked.
            commandExecutor.ExecuteNonQuery("ALTER TABLE [Executions].[GuidanceForActionResumptionExecution] ADD CONSTRAINT [FK_GuidanceForActionResumptionExecution_ActionResumptionExecution_ExecutionId] FOREIGN KEY ([ExecutionId]) REFERENCES [Executions].[ActionResumptionExecution] ([Id]);");
            commandExecutor.ExecuteNonQuery("ALTER TABLE [Executions].[GuidanceForActionResumptionExecution] ADD CONSTRAINT [FK_GuidanceForActionResumptionExecution_BaseInterruptionExecution_InterruptionExecutionId] FOREIGN KEY ([InterruptionExecutionId]) REFERENCES [Executions].[BaseInterruptionExecution] ([Id]);");
            commandExecutor.ExecuteNonQuery("ALTER TABLE [Executions].[GuidanceForMachineRetentionExecution] ADD CONSTRAINT [FK_GuidanceForMachineRetentionExecution_BaseInterruptionExecution_InterruptionExecutionId] FOREIGN KEY ([InterruptionExecutionId]) REFERENCES [Executions].[BaseInterruptionExecution] ([Id]);");
            // Same name as the key dropped earlier, now on the nullable nvarchar(450) ExecutionId
            // set up above; rows with NULL are not checked against RetentionPolicyExecution.
            commandExecutor.ExecuteNonQuery("ALTER TABLE [Executions].[GuidanceForMachineRetentionExecution] ADD CONSTRAINT [FK_GuidanceForMachineRetentionExecution_RetentionPolicyExecution_ExecutionId] FOREIGN KEY ([ExecutionId]) REFERENCES [Executions].[RetentionPolicyExecution] ([Id]);");
            commandExecutor.ExecuteNonQuery("ALTER TABLE [Executions].[GuidanceForNewActionDispatcherExecution] ADD CONSTRAINT [FK_GuidanceForNewActionDispatcherExecution_ActionRetryExecution_ExecutionId] FOREIGN KEY ([ExecutionId]) REFERENCES [Executions].[ActionRetryExecution] ([Id]);");
            commandExecutor.ExecuteNonQuery("ALTER TABLE [Executions].[GuidanceForNewActionDispatcherExecution] ADD CONSTRAINT [FK_GuidanceForNewActionDispatcherExecution_BaseInterruptionExecution_InterruptionExecutionId] FOREIGN KEY ([InterruptionExecutionId]) REFERENCES [Executions].[BaseInterruptionExecution] ([Id]);");
            commandExecutor.ExecuteNonQuery("ALTER TABLE [Executions].[KnownExecutionError] ADD CONSTRAINT [FK_KnownExecutionError_CurrentlyExecutingStepsExecution_CurrentlyExecutingStepsExecutionId] FOREIGN KEY ([CurrentlyExecutingStepsExecutionId]) REFERENCES [Executions].[CurrentlyExecutingStepsExecution] ([Id]);");
            // Self-reference: InnerErrorId names another KnownExecutionError row, so under NO
            // ACTION an inner error cannot be deleted while an outer error still names it; delete
            // the outer error first.
            commandExecutor.ExecuteNonQuery("ALTER TABLE [Executions].[KnownExecutionError] ADD CONSTRAINT [FK_KnownExecutionError_KnownExecutionError_InnerErrorId] FOREIGN KEY ([InnerErrorId]) REFERENCES [Executions].[KnownExecutionError] ([Id]);");
            commandExecutor.ExecuteNonQuery("ALTER TABLE [Executions].[KnownExecutionError] ADD CONSTRAINT [FK_KnownExecutionError_ParallelMachineExecution_ParallelMachineExecutionId] FOREIGN KEY ([ParallelMachineExecutionId]) REFERENCES [Executions].[ParallelMachineExecution] ([Id]);");
            commandExecutor.ExecuteNonQuery("ALTER TABLE [Executions].[MachineExecutionParallelSlot] ADD CONSTRAINT [FK_MachineExecutionParallelSlot_ParallelMachineExecution_ParallelMachineExecutionId] FOREIGN KEY ([ParallelMachineExecutionId]) REFERENCES [Executions].[ParallelMachineExecution] ([Id]);");
            commandExecutor.ExecuteNonQuery("ALTER TABLE [Executions].[MachineExecutionParallelSlot] ADD CONSTRAINT [FK_MachineExecutionParallelSlot_PlannedExecution<MachineExecution>_CurrentExecutionId] FOREIGN KEY ([CurrentExecutionId]) REFERENCES [Executions].[PlannedExecution<MachineExecution>] ([Id]);");
            commandExecutor.ExecuteNonQuery("ALTER TABLE [Executions].[MachineRetentionExecution] ADD CONSTRAINT [FK_MachineRetentionExecution_StepExecutionBase_ApplyRetentionStepExecutionId] FOREIGN KEY ([ApplyRetentionStepExecutionId]) REFERENCES [Executions].[StepExecutionBase] ([Id]);");
            commandExecutor.ExecuteNonQuery("ALTER TABLE [Executions].[MachineRetentionExecution] ADD CONSTRAINT [FK_MachineRetentionExecution_TransientErrorDetectionForMachineRetentionExecution_TransientErrorDetectionExecutionId] FOREIGN KEY ([TransientErrorDetectionExecutionId]) REFERENCES [Executions].[TransientErrorDetectionForMachineRetentionExecution] ([Id]);");
            commandExecutor.ExecuteNonQuery("ALTER TABLE [Executions].[PlannedExecution<MachineExecution>] ADD CONSTRAINT [FK_PlannedExecution<MachineExecution>_MachineExecution_WorkItemId] FOREIGN KEY ([WorkItemId]) REFERENCES [Executions].[MachineExecution] ([Id]);");
            commandExecutor.ExecuteNonQuery("ALTER TABLE [Executions].[PlannedExecution<MachineExecution>] ADD CONSTRAINT [FK_PlannedExecution<MachineExecution>_ParallelMachineExecution_ParallelMachineExecutionId] FOREIGN KEY ([ParallelMachineExecutionId]) REFERENCES [Executions].[ParallelMachineExecution] ([Id]);");
            commandExecutor.ExecuteNonQuery("ALTER TABLE [Executions].[PlannedExecution<StepExecutionBase>] ADD CONSTRAINT [FK_PlannedExecution<StepExecutionBase>_CurrentlyExecutingStepsExecution_CurrentlyExecutingStepsExecutionId] FOREIGN KEY ([CurrentlyExecutingStepsExecutionId]) REFERENCES [Executions].[CurrentlyExecutingStepsExecution] ([Id]);");
            commandExecutor.ExecuteNonQuery("ALTER TABLE [Executions].[PlannedExecution<StepExecutionBase>] ADD CONSTRAINT [FK_PlannedExecution<StepExecutionBase>_StepExecutionBase_WorkItemId] FOREIGN KEY ([WorkItemId]) REFERENCES [Executions].[StepExecutionBase] ([Id]);");
            commandExecutor.ExecuteNonQuery("ALTER TABLE [Executions].[ResumeCurrentStepsExecution] ADD CONSTRAINT [FK_ResumeCurrentStepsExecution_ProcessExecutions_ProcessExecutionId] FOREIGN KEY ([ProcessExecutionId]) REFERENCES [Executions].[ProcessExecutions] ([Id]);");
            commandExecutor.ExecuteNonQuery("ALTER TABLE [Executions].[ScriptExecution] ADD CONSTRAINT [FK_ScriptExecution_CalamariExecution_CalamariExecutionId] FOREIGN KEY ([CalamariExecutionId]) REFERENCES [Executions].[CalamariExecution] ([Id]);");
            commandExecutor.ExecuteNonQuery("ALTER TABLE [Executions].[ScriptExecution] ADD CONSTRAINT [FK_ScriptExecution_KnownExecutionError_ErrorId] FOREIGN KEY ([ErrorId]) REFERENCES [Executions].[KnownExecutionError] ([Id]);");
            commandExecutor.ExecuteNonQuery("ALTER TABLE [Executions].[ServerActionHandlerExecution] ADD CONSTRAINT [FK_ServerActionHandlerExecution_BaseInterruptionCreationExecution_InterruptionCreationExecutionId] FOREIGN KEY ([InterruptionCreationExecutionId]) REFERENCES [Executions].[BaseInterruptionCreationExecution] ([Id]);");
            commandExecutor.ExecuteNonQuery("ALTER TABLE [Executions].[ServerActionHandlerExecution] ADD CONSTRAINT [FK_ServerActionHandlerExecution_BaseWaitForInterruptionExecution_WaitForInterruptionExecutionId] FOREIGN KEY ([WaitForInterruptionExecutionId]) REFERENCES [Executions].[BaseWaitForInterruptionExecution] ([Id]);");
            commandExecutor.ExecuteNonQuery("ALTER TABLE [Executions].[ServerActionHandlerExecution] ADD CONSTRAINT [FK_ServerActionHandlerExecution_HealthCheckExecution_HealthCheckExecutionId] FOREIGN KEY ([HealthCheckExecutionId]) REFERENCES [Executions].[HealthCheckExecution] ([Id]);");
            commandExecutor.ExecuteNonQuery("ALTER TABLE [Executions].[ServerActionHandlerExecution] ADD CONSTRAINT [FK_ServerActionHandlerExecution_UpdateMachinesInDeploymentExecution_UpdateMachinesInDeploymentExecutionId] FOREIGN KEY ([UpdateMachinesInDeploymentExecutionId]) REFERENCES [Executions].[UpdateMachinesInDeploymentExecution] ([Id]);");
            commandExecutor.ExecuteNonQuery("ALTER TABLE [Executions].[ServiceMessage] ADD CONSTRAINT [FK_ServiceMessage_ScriptExecution_ScriptExecutionId] FOREIGN KEY ([ScriptExecutionId]) REFERENCES [Executions].[ScriptExecution] ([Id]);");
            commandExecutor.ExecuteNonQuery("ALTER TABLE [Executions].[ServiceMessageProperty] ADD CONSTRAINT [FK_ServiceMessageProperty_ServiceMessage_ServiceMessageId] FOREIGN KEY ([ServiceMessageId]) REFERENCES [Executions].[ServiceMessage] ([Id]);");
            commandExecutor.ExecuteNonQuery("ALTER TABLE [Executions].[StepExecutionBase] ADD CONSTRAINT [FK_StepExecutionBase_KnownExecutionError_ErrorId] FOREIGN KEY ([ErrorId]) REFERENCES [Executions].[KnownExecutionError] ([Id]);");
            commandExecutor.ExecuteNonQuery("ALTER TABLE [Executions].[StepExecutionBase] ADD CONSTRAINT [FK_StepExecutionBase_ParallelMachineExecution_ParallelMachineExecutionId] FOREIGN KEY ([ParallelMachineExecutionId]) REFERENCES [Executions].[ParallelMachineExecution] ([Id]);");
            commandExecutor.ExecuteNonQuery("ALTER TABLE [Executions].[StepsExecutionParallelSlot] ADD CONSTRAINT [FK_StepsExecutionParallelSlot_CurrentlyExecutingStepsExecution_CurrentlyExecutingStepsExecutionId] FOREIGN KEY ([CurrentlyExecutingStepsExecutionId]) REFERENCES [Executions].[CurrentlyExecutingStepsExecution] ([Id]);");
            commandExecutor.ExecuteNonQuery("ALTER TABLE [Executions].[StepsExecutionParallelSlot] ADD CONSTRAINT [FK_StepsExecutionParallelSlot_PlannedExecution<StepExecutionBase>_CurrentExecutionId] FOREIGN KEY ([CurrentExecutionId]) REFERENCES [Executions].[PlannedExecution<StepExecutionBase>] ([Id]);");
            commandExecutor.ExecuteNonQuery("ALTER TABLE [Executions].[TaskLogState] ADD CONSTRAINT [FK_TaskLogState_ProcessExecutions_ProcessExecutionId] FOREIGN KEY ([ProcessExecutionId]) REFERENCES [Executions].[ProcessExecutions] ([Id]);");
            commandExecutor.ExecuteNonQuery("ALTER TABLE [Executions].[TransientErrorDetectionForActionDispatcherExecution] ADD CONSTRAINT [FK_TransientErrorDetectionForActionDispatcherExecution_GuidanceForActionDispatcherExecution_ExecutionId] FOREIGN KEY ([ExecutionId]) REFERENCES [Executions].[GuidanceForActionDispatcherExecution] ([Id]);");
            // The reversed link from a transient error detection to its guidance, on the
            // ExecutionId column added and backfilled above; it takes over from the guidance-side
            // TransientErrorDetectionExecutionId key, which is not restored.
            commandExecutor.ExecuteNonQuery("ALTER TABLE [Executions].[TransientErrorDetectionForActionResumptionExecution] ADD CONSTRAINT [FK_TransientErrorDetectionForActionResumptionExecution_GuidanceForActionResumptionExecution_ExecutionId] FOREIGN KEY ([ExecutionId]) REFERENCES [Executions].[GuidanceForActionResumptionExecution] ([Id]);");
            // The detection row keeps its key to ResumeCurrentStepsExecution as well, so it now
            // references two parents and must be deleted before either of them.
            commandExecutor.ExecuteNonQuery("ALTER TABLE [Executions].[TransientErrorDetectionForActionResumptionExecution] ADD CONSTRAINT [FK_TransientErrorDetectionForActionResumptionExecution_ResumeCurrentStepsExecution_ResumeCurrentStepsExecutionId] FOREIGN KEY ([ResumeCurrentStepsExecutionId]) REFERENCES [Executions].[ResumeCurrentStepsExecution] ([Id]);");
            // Restores the machine-retention detection's link to its guidance on the ExecutionId
            // column that was made a nullable uniqueidentifier earlier; SQL Server accepts the key
            // only if GuidanceForMachineRetentionExecution.Id has that same type.
            commandExecutor.ExecuteNonQuery("ALTER TABLE [Executions].[TransientErrorDetectionForMachineRetentionExecution] ADD CONSTRAINT [FK_TransientErrorDetectionForMachineRetentionExecution_GuidanceForMachineRetentionExecution_ExecutionId] FOREIGN KEY ([ExecutionId]) REFERENCES [Executions].[GuidanceForMachineRetentionExecution] ([Id]);");
        }

        /// <summary>
        /// Cancels the active V2Resilient server tasks, then deletes the stored execution state:
        /// the execution tables in the NSB schema, the matching messages in the CoreEndpoint
        /// tables, and every row of the listed Executions tables. Each Executions table is emptied
        /// before the tables it references through the keys UpgradeSql drops afterwards, so the
        /// deletes succeed while those keys still exist.
        /// </summary>
        private void DeleteExistingExecutions(IDbCommandExecutor commandExecutor)
        {
            // Marks V2Resilient tasks that are New, Queued, Executing or Cancelling as Canceled
            // and stamps CompletedTime with SYSDATETIMEOFFSET(), the server's current time with
            // its offset. Tasks in other states or on other pipelines are left alone, so a task
            // that already finished keeps its own CompletedTime. It runs before any execution row
            // is deleted.
            commandExecutor.ExecuteNonQuery(@"UPDATE s 
SET s.State = 'Canceled', CompletedTime = SYSDATETIMEOFFSET()
FROM dbo.ServerTask s
WHERE s.State IN ('Executing', 'Cancelling', 'Queued', 'New') AND s.ExecutionPipeline = 'V2Resilient'
");
            // Empties this table and, on the next line, its .Delayed companion; the same pair
            // pattern repeats for the AtMostOnce and LowDbUsage tables. All six are cleared
            // outright, unlike CoreEndpoint below.
            commandExecutor.ExecuteNonQuery(@"DELETE FROM [NSB].[ExecutionsEndpoint]");
            commandExecutor.ExecuteNonQuery(@"DELETE FROM [NSB].[ExecutionsEndpoint.Delayed]");
            commandExecutor.ExecuteNonQuery(@"DELETE FROM [NSB].[AtMostOnceExecutionsEndpoint]");
            commandExecutor.ExecuteNonQuery(@"DELETE FROM [NSB].[AtMostOnceExecutionsEndpoint.Delayed]");
            commandExecutor.ExecuteNonQuery(@"DELETE FROM [NSB].[LowDbUsageExecutionsEndpoint]");
            commandExecutor.ExecuteNonQuery(@"DELETE FROM [NSB].[LowDbUsageExecutionsEndpoint.Delayed]");
            
            // SubscriptionRouting is emptied completely, not just rows tied to executions.
            commandExecutor.ExecuteNonQuery(@"DELETE FROM [NSB].[SubscriptionRouting]");
            // Only rows whose headers contain one of the listed names are removed. Each LIKE
            // '%name%' is a substring match, so headers containing
            // ProcessExecutionCompletedServiceBusEvent anywhere are deleted. Rows whose headers
            // are NULL match no LIKE and are kept, as are rows matching none of the names.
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

            // Applies the same header filter to CoreEndpoint.Delayed; a name added to one list and
            // not the other would leave matching rows in that table.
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
            
            // From here each Executions table loses all its rows, with no filter, so executions of
            // any pipeline go, not only the tasks cancelled above. While the old keys exist, a
            // referencing table must come before the table it references.
            commandExecutor.ExecuteNonQuery(@"DELETE FROM [Executions].[TaskLogState]");
            commandExecutor.ExecuteNonQuery(@"DELETE FROM [Executions].[StepsExecutionParallelSlot]");
            commandExecutor.ExecuteNonQuery(@"DELETE FROM [Executions].[ServiceMessageProperty]");
            commandExecutor.ExecuteNonQuery(@"DELETE FROM [Executions].[MachineRetentionExecution]");
            commandExecutor.ExecuteNonQuery(@"DELETE FROM [Executions].[MachineExecutionParallelSlot]");
            commandExecutor.ExecuteNonQuery(@"DELETE FROM [Executions].[ExecutionsBaseInterruption]");
            commandExecutor.ExecuteNonQuery(@"DELETE FROM [Executions].[DeferredActionArgs<WriteEventArgs>]");
            // Comes before GuidanceForActionResumptionExecution because, at this point, its
            // GuidanceExecutionId is still a foreign key to that table.
            commandExecutor.ExecuteNonQuery(@"DELETE FROM [Executions].[ActionResumptionExecution]");
            commandExecutor.ExecuteNonQuery(@"DELETE FROM [Executions].[ActionExecution]");
            commandExecutor.ExecuteNonQuery(@"DELETE FROM [Executions].[AcquisitionTaskPlanExecution]");
            // WriteEventArgs follows DeferredActionArgs<WriteEventArgs>, whose ActionArgsId
            // references it; SensitiveDataMaskState<WriteEventArgs> comes later for the same
            // reason.
            commandExecutor.ExecuteNonQuery(@"DELETE FROM [Executions].[WriteEventArgs]");
            commandExecutor.ExecuteNonQuery(@"DELETE FROM [Executions].[TransientErrorDetectionForMachineRetentionExecution]");
            commandExecutor.ExecuteNonQuery(@"DELETE FROM [Executions].[TransientErrorDetectionForActionDispatcherExecution]");
            // ServiceMessage comes after ServiceMessageProperty, which references it, and before
            // ScriptExecution, which it references.
            commandExecutor.ExecuteNonQuery(@"DELETE FROM [Executions].[ServiceMessage]");
            commandExecutor.ExecuteNonQuery(@"DELETE FROM [Executions].[SensitiveValueMaskerState<WriteEventArgs>]");
            commandExecutor.ExecuteNonQuery(@"DELETE FROM [Executions].[PlannedExecution<StepExecutionBase>]");
            commandExecutor.ExecuteNonQuery(@"DELETE FROM [Executions].[PlannedExecution<MachineExecution>]");
            // Precedes TransientErrorDetectionForActionResumptionExecution on the next line
            // because the guidance row still holds the TransientErrorDetectionExecutionId key to
            // it.
            commandExecutor.ExecuteNonQuery(@"DELETE FROM [Executions].[GuidanceForActionResumptionExecution]");
            commandExecutor.ExecuteNonQuery(@"DELETE FROM [Executions].[TransientErrorDetectionForActionResumptionExecution]");
            commandExecutor.ExecuteNonQuery(@"DELETE FROM [Executions].[SensitiveDataMaskState<WriteEventArgs>]");
            commandExecutor.ExecuteNonQuery(@"DELETE FROM [Executions].[ScriptExecution]");
            // MachineExecution follows ActionExecution and PlannedExecution<MachineExecution>,
            // both of which reference it, and precedes StepExecutionBase, which it references
            // through StepExecutionId.
            commandExecutor.ExecuteNonQuery(@"DELETE FROM [Executions].[MachineExecution]");
            commandExecutor.ExecuteNonQuery(@"DELETE FROM [Executions].[GuidanceForMachineRetentionExecution]");
            commandExecutor.ExecuteNonQuery(@"DELETE FROM [Executions].[GuidanceForActionDispatcherExecution]");
            commandExecutor.ExecuteNonQuery(@"DELETE FROM [Executions].[ScriptOutputFilterState]");
            commandExecutor.ExecuteNonQuery(@"DELETE FROM [Executions].[RetentionPolicyExecution]");
            commandExecutor.ExecuteNonQuery(@"DELETE FROM [Executions].[ResumeCurrentStepsExecution]");
            // BaseDispatcherExecution goes before ServerActionHandlerExecution,
            // GuidanceForNewActionDispatcherExecution and the worker leasing and releasing tables,
            // each of which it references.
            commandExecutor.ExecuteNonQuery(@"DELETE FROM [Executions].[BaseDispatcherExecution]");
            commandExecutor.ExecuteNonQuery(@"DELETE FROM [Executions].[ServerActionHandlerExecution]");
            commandExecutor.ExecuteNonQuery(@"DELETE FROM [Executions].[GuidanceForNewActionDispatcherExecution]");
            commandExecutor.ExecuteNonQuery(@"DELETE FROM [Executions].[BaseWorkerReleasingExecution]");
            commandExecutor.ExecuteNonQuery(@"DELETE FROM [Executions].[BaseWorkerLeasingExecution]");
            commandExecutor.ExecuteNonQuery(@"DELETE FROM [Executions].[UpdateMachinesInDeploymentExecution]");
            commandExecutor.ExecuteNonQuery(@"DELETE FROM [Executions].[HealthCheckExecution]");
            commandExecutor.ExecuteNonQuery(@"DELETE FROM [Executions].[BaseWaitForInterruptionExecution]");
            commandExecutor.ExecuteNonQuery(@"DELETE FROM [Executions].[BaseInterruptionExecution]");
            commandExecutor.ExecuteNonQuery(@"DELETE FROM [Executions].[BaseInterruptionCreationExecution]");
            // The retry chain is removed in reference order: ActionRetryExecution, then the delay
            // and timeout rows it names, then ActionExecutorExecution, then
            // BaseCalamariCommandExecution.
            commandExecutor.ExecuteNonQuery(@"DELETE FROM [Executions].[ActionRetryExecution]");
            commandExecutor.ExecuteNonQuery(@"DELETE FROM [Executions].[BaseDelayExecution]");
            commandExecutor.ExecuteNonQuery(@"DELETE FROM [Executions].[BaseActionTimeoutExecution]");
            commandExecutor.ExecuteNonQuery(@"DELETE FROM [Executions].[ActionExecutorExecution]");
            commandExecutor.ExecuteNonQuery(@"DELETE FROM [Executions].[BaseScriptOutputActionExecution]");
            commandExecutor.ExecuteNonQuery(@"DELETE FROM [Executions].[BaseCalamariCommandExecution]");
            // StepExecutionBase is cleared after the tables that reference it are empty, and
            // before KnownExecutionError and ParallelMachineExecution, which it references.
            commandExecutor.ExecuteNonQuery(@"DELETE FROM [Executions].[StepExecutionBase]");
            commandExecutor.ExecuteNonQuery(@"DELETE FROM [Executions].[CalamariExecution]");
            // KnownExecutionError is referenced from many tables emptied above and itself
            // references ParallelMachineExecution and CurrentlyExecutingStepsExecution, so it sits
            // before both.
            commandExecutor.ExecuteNonQuery(@"DELETE FROM [Executions].[KnownExecutionError]");
            commandExecutor.ExecuteNonQuery(@"DELETE FROM [Executions].[ParallelMachineExecution]");
            // Deleted before CurrentlyExecutingStepsExecution because, until UpgradeSql drops the
            // column, ProcessExecutions.CurrentlyExecutingStepsExecutionId references that table.
            commandExecutor.ExecuteNonQuery(@"DELETE FROM [Executions].[ProcessExecutions]");
            // Emptied last of the Executions tables; its ProcessExecutionId later becomes NOT NULL
            // and gets a unique index with no backfill, which depends on this table holding no
            // rows.
            commandExecutor.ExecuteNonQuery(@"DELETE FROM [Executions].[CurrentlyExecutingStepsExecution]");
            
            // Clears this NSB table outright after the Executions tables; no key handled in this
            // script fixes its place in the order.
            commandExecutor.ExecuteNonQuery(@"DELETE FROM [NSB].[ExecutionsEndpoint_ProcessExecutionSaga]");

        }
    }
}
