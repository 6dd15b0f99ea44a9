/*
 * Cancels unfinished V2Resilient server tasks, empties the NSB message tables and the listed
 * Executions tables, then replaces BaseActionExecutorExecution with ActionExecutorExecution. The
 * new table can point at a row in either of two new tables, BaseCalamariCommandExecution and
 * BaseScriptOutputActionExecution. ActionRetryExecution's foreign key is moved onto the new table.
 * Order matters: rows go before the key that would orphan them, the old constraint goes before its
 * table, referenced tables are created before the tables that point at them, and the re-pointed
 * key comes last. Export sets are not touched.
 */
using DbUp.Engine.Output;
using Octopus.Core.Initialization;
using Octopus.Upgraders.CommonUpgraders;
using Octopus.Upgraders.ExportSet;

namespace Octopus.Upgraders.UpgradeScripts
{
    public class Script0555CommonActionExecutionOrchestration : UpgradeScript
    {
        /// <summary>
        /// Left empty, so export sets pass through this script unchanged and only the database
        /// schema moves.
        /// </summary>
        public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
        {
        }

        /// <summary>
        /// Runs each statement as its own command in the order written. The deletes have to come
        /// before the DDL, because the foreign key added at the end is checked against whatever
        /// rows ActionRetryExecution still holds.
        /// </summary>
        public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
        {
            // Only rows that are both on the V2Resilient pipeline and in one of the four listed
            // states change. For example, a Queued V2Resilient task becomes Canceled, while a
            // Queued task on another pipeline keeps its state.
            commandExecutor.ExecuteNonQuery(@"UPDATE s 
SET s.State = 'Canceled'
FROM dbo.ServerTask s
WHERE s.State IN ('Executing', 'Cancelling', 'Queued', 'New') AND s.ExecutionPipeline = 'V2Resilient'
");
            // These deletes have no WHERE clause, so no queued or delayed message row is kept
            // across the upgrade.
            commandExecutor.ExecuteNonQuery(@"DELETE FROM [NSB].[ExecutionsEndpoint]");
            commandExecutor.ExecuteNonQuery(@"DELETE FROM [NSB].[ExecutionsEndpoint.Delayed]");
            commandExecutor.ExecuteNonQuery(@"DELETE FROM [NSB].[CoreEndpoint]");
            commandExecutor.ExecuteNonQuery(@"DELETE FROM [NSB].[CoreEndpoint.Delayed]");
            commandExecutor.ExecuteNonQuery(@"DELETE FROM [NSB].[SubscriptionRouting]");

            // Each delete empties its whole table. ActionRetryExecution is cleared before
            // BaseActionExecutorExecution, the table named in the constraint dropped below, so the
            // old table can be dropped and the new key added with no orphaned rows.
            commandExecutor.ExecuteNonQuery(@"delete from [Executions].[AcquisitionTaskPlanExecution]");
            commandExecutor.ExecuteNonQuery(@"delete from [Executions].[ActionExecution]");
            commandExecutor.ExecuteNonQuery(@"delete from [Executions].[DeferredActionArgs<WriteEventArgs>]");
            commandExecutor.ExecuteNonQuery(@"delete from [Executions].[MachineExecutionParallelSlot]");
            commandExecutor.ExecuteNonQuery(@"delete from [Executions].[RetentionParallelSlot]");
            commandExecutor.ExecuteNonQuery(@"delete from [Executions].[ServiceMessageProperty]");
            commandExecutor.ExecuteNonQuery(@"delete from [Executions].[StepsExecutionParallelSlot]");
            commandExecutor.ExecuteNonQuery(@"delete from [Executions].[TaskLogState]");
            commandExecutor.ExecuteNonQuery(@"delete from [Executions].[PlannedExecution<MachineExecution>]");
            commandExecutor.ExecuteNonQuery(@"delete from [Executions].[PlannedExecution<MachineRetentionExecution>]");
            commandExecutor.ExecuteNonQuery(@"delete from [Executions].[PlannedExecution<StepExecutionBase>]");
            commandExecutor.ExecuteNonQuery(@"delete from [Executions].[ProcessExecutions]");
            commandExecutor.ExecuteNonQuery(@"delete from [Executions].[SensitiveValueMaskerState<WriteEventArgs>]");
            commandExecutor.ExecuteNonQuery(@"delete from [Executions].[ServiceMessage]");
            commandExecutor.ExecuteNonQuery(@"delete from [Executions].[TransientErrorDetectionForActionDispatcherExecution]");
            commandExecutor.ExecuteNonQuery(@"delete from [Executions].[GuidanceForActionDispatcherExecution]");
            commandExecutor.ExecuteNonQuery(@"delete from [Executions].[MachineRetentionExecution]");
            commandExecutor.ExecuteNonQuery(@"delete from [Executions].[ScriptExecution]");
            commandExecutor.ExecuteNonQuery(@"delete from [Executions].[StepExecutionBase]");
            commandExecutor.ExecuteNonQuery(@"delete from [Executions].[BaseDispatcherExecution]");
            commandExecutor.ExecuteNonQuery(@"delete from [Executions].[TransientErrorDetectionForMachineRetentionExecution]");
            commandExecutor.ExecuteNonQuery(@"delete from [Executions].[GuidanceForMachineRetentionExecution]");
            commandExecutor.ExecuteNonQuery(@"delete from [Executions].[GuidanceForNewActionDispatcherExecution]");
            commandExecutor.ExecuteNonQuery(@"delete from [Executions].[ActionRetryExecution]");
            commandExecutor.ExecuteNonQuery(@"delete from [Executions].[BaseInterruptionExecution]");
            commandExecutor.ExecuteNonQuery(@"delete from [Executions].[BaseActionExecutorExecution]");
            commandExecutor.ExecuteNonQuery(@"delete from [Executions].[CalamariExecution]");
            commandExecutor.ExecuteNonQuery(@"delete from [Executions].[KnownExecutionError]");
            commandExecutor.ExecuteNonQuery(@"delete from [Executions].[ScriptOutputFilterState]");
            commandExecutor.ExecuteNonQuery(@"delete from [Executions].[ParallelRetentionExecution]");
            commandExecutor.ExecuteNonQuery(@"delete from [Executions].[SensitiveDataMaskState<WriteEventArgs>]");
            commandExecutor.ExecuteNonQuery(@"delete from [Executions].[RetentionPolicyExecution]");
            commandExecutor.ExecuteNonQuery(@"delete from [Executions].[WriteEventArgs]");
            commandExecutor.ExecuteNonQuery(@"delete from [Executions].[MachineExecution]");
            commandExecutor.ExecuteNonQuery(@"delete from [Executions].[BaseWorkerLeasingExecution]");
            commandExecutor.ExecuteNonQuery(@"delete from [Executions].[BaseWorkerReleasingExecution]");
            commandExecutor.ExecuteNonQuery(@"delete from [Executions].[ParallelMachineExecution]");
            commandExecutor.ExecuteNonQuery(@"delete from [Executions].[CurrentlyExecutingStepsExecution]");

            // SQL Server will not drop a table that a foreign key still refers to, so this
            // constraint on ActionRetryExecution is removed before the DROP TABLE below.
            commandExecutor.ExecuteNonQuery(@"ALTER TABLE [Executions].[ActionRetryExecution] DROP CONSTRAINT [FK_ActionRetryExecution_BaseActionExecutorExecution_ActionExecutorExecutionId];
");
            commandExecutor.ExecuteNonQuery(@"DROP TABLE [Executions].[BaseActionExecutorExecution];
");
            // Created before ActionExecutorExecution, because that table's foreign key must
            // reference an existing table. CalamariExecutionId is nullable, so a row need not link
            // to a CalamariExecution. DataVersion is a rowversion that SQL Server sets itself on
            // every insert and update.
            commandExecutor.ExecuteNonQuery(@"CREATE TABLE [Executions].[BaseCalamariCommandExecution] (
    [Id] uniqueidentifier NOT NULL,
    [DataVersion] rowversion NOT NULL,
    [Discriminator] nvarchar(34) NOT NULL,
    [CalamariExecutionId] nvarchar(450) NULL,
    [IsCompleted] bit NOT NULL,
    CONSTRAINT [PK_BaseCalamariCommandExecution] PRIMARY KEY ([Id]),
    CONSTRAINT [FK_BaseCalamariCommandExecution_CalamariExecution_CalamariExecutionId] FOREIGN KEY ([CalamariExecutionId]) REFERENCES [Executions].[CalamariExecution] ([Id])
);
");

            // The second target of ActionExecutorExecution's foreign keys, with no outgoing links
            // of its own. Its Discriminator allows 55 characters, against 34 in the Calamari
            // command table.
            commandExecutor.ExecuteNonQuery(@"CREATE TABLE [Executions].[BaseScriptOutputActionExecution] (
    [Id] uniqueidentifier NOT NULL,
    [DataVersion] rowversion NOT NULL,
    [Discriminator] nvarchar(55) NOT NULL,
    [IsCompleted] bit NOT NULL,
    CONSTRAINT [PK_BaseScriptOutputActionExecution] PRIMARY KEY ([Id])
);
");

            // Both links are nullable, so an executor row may point at a Calamari command, a
            // script output action, both or neither. Neither key cascades, so a referenced row
            // cannot be deleted while an executor row still points at it.
            commandExecutor.ExecuteNonQuery(@"CREATE TABLE [Executions].[ActionExecutorExecution] (
    [Id] uniqueidentifier NOT NULL,
    [DataVersion] rowversion NOT NULL,
    [ActionHandlerName] nvarchar(max) NOT NULL,
    [CalamariCommandExecutionId] uniqueidentifier NULL,
    [ScriptOutputActionExecutionId] uniqueidentifier NULL,
    [ExecutionTimeout] time NULL,
    [ActionExecutorTargetName] nvarchar(max) NOT NULL,
    [IsCompleted] bit NOT NULL,
    CONSTRAINT [PK_ActionExecutorExecution] PRIMARY KEY ([Id]),
    CONSTRAINT [FK_ActionExecutorExecution_BaseCalamariCommandExecution_CalamariCommandExecutionId] FOREIGN KEY ([CalamariCommandExecutionId]) REFERENCES [Executions].[BaseCalamariCommandExecution] ([Id]),
    CONSTRAINT [FK_ActionExecutorExecution_BaseScriptOutputActionExecution_ScriptOutputActionExecutionId] FOREIGN KEY ([ScriptOutputActionExecutionId]) REFERENCES [Executions].[BaseScriptOutputActionExecution] ([Id])
);
");

            // SQL Server does not index foreign key columns on its own, so these three indexes
            // serve lookups by the link columns and the reference checks made when a referenced
            // row is deleted.
            commandExecutor.ExecuteNonQuery(@"CREATE INDEX [IX_ActionExecutorExecution_CalamariCommandExecutionId] ON [Executions].[ActionExecutorExecution] ([CalamariCommandExecutionId]);
");
            commandExecutor.ExecuteNonQuery(@"CREATE INDEX [IX_ActionExecutorExecution_ScriptOutputActionExecutionId] ON [Executions].[ActionExecutorExecution] ([ScriptOutputActionExecutionId]);
");
            commandExecutor.ExecuteNonQuery(@"CREATE INDEX [IX_BaseCalamariCommandExecution_CalamariExecutionId] ON [Executions].[BaseCalamariCommandExecution] ([CalamariExecutionId]);
");
            // Re-points ActionRetryExecution.ActionExecutorExecutionId at the new table. The check
            // of existing rows passes because ActionRetryExecution was emptied above.
            commandExecutor.ExecuteNonQuery(@"ALTER TABLE [Executions].[ActionRetryExecution] ADD CONSTRAINT [FK_ActionRetryExecution_ActionExecutorExecution_ActionExecutorExecutionId] FOREIGN KEY ([ActionExecutorExecutionId]) REFERENCES [Executions].[ActionExecutorExecution] ([Id]);
");
        }
    }
}
