/*
 * Renames five tables in the Executions schema so their names hold no angle brackets, along with
 * their primary keys, indexes, one column and the foreign keys that touch them. The order is
 * forced by SQL Server's constraint rules: every foreign key that points at or lives on an
 * affected table is dropped first, then the primary keys, then tables, indexes and the column are
 * renamed with sp_rename. Primary keys are added back under the new names before the foreign keys,
 * because a foreign key can only reference a key that already exists.
 */
using DbUp.Engine.Output;
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;

namespace Octopus.Upgraders.UpgradeScripts;

public class Script0612FixInvalidCharactersInExecutionsTables : UpgradeScript
{
    /// <summary>
    /// No export set data changes here, so this step is left empty and only the database schema is
    /// altered.
    /// </summary>
    public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
    {
    }

    /// <summary>
    /// Every statement runs as its own call in a fixed sequence; moving a primary-key drop above
    /// the foreign keys that reference it, or a foreign-key add above its target's primary key,
    /// makes SQL Server reject the statement.
    /// </summary>
    public override void UpgradeSql(
        IDbCommandExecutor db,
        IUpgradeLog log)
    {
        // Remove foreign keys that may restrict...
        db.ExecuteNonQuery("ALTER TABLE [Executions].[DeferredActionArgs<WriteEventArgs>] DROP CONSTRAINT [FK_DeferredActionArgs<WriteEventArgs>_SensitiveDataMaskState<WriteEventArgs>_SensitiveDataMaskState<WriteEventArgs>Id];");
        // This key points at WriteEventArgs, which keeps its name, but it is still dropped because
        // its own name carries the bracketed table name and it sits on a table being renamed.
        db.ExecuteNonQuery("ALTER TABLE [Executions].[DeferredActionArgs<WriteEventArgs>] DROP CONSTRAINT [FK_DeferredActionArgs<WriteEventArgs>_WriteEventArgs_ActionArgsId];");
        // MachineExecutionParallelSlot, StepsExecutionParallelSlot and TaskLogState keep their
        // names, but their foreign keys reference primary keys dropped below, and SQL Server
        // refuses to drop a primary key while a foreign key still references it.
        db.ExecuteNonQuery("ALTER TABLE [Executions].[MachineExecutionParallelSlot] DROP CONSTRAINT [FK_MachineExecutionParallelSlot_PlannedExecution<MachineExecution>_CurrentExecutionId];");
        db.ExecuteNonQuery("ALTER TABLE [Executions].[PlannedExecution<MachineExecution>] DROP CONSTRAINT [FK_PlannedExecution<MachineExecution>_MachineExecution_WorkItemId];");
        db.ExecuteNonQuery("ALTER TABLE [Executions].[PlannedExecution<MachineExecution>] DROP CONSTRAINT [FK_PlannedExecution<MachineExecution>_ParallelMachineExecution_ParallelMachineExecutionId];");
        db.ExecuteNonQuery("ALTER TABLE [Executions].[PlannedExecution<StepExecutionBase>] DROP CONSTRAINT [FK_PlannedExecution<StepExecutionBase>_CurrentlyExecutingStepsExecution_CurrentlyExecutingStepsExecutionId];");
        db.ExecuteNonQuery("ALTER TABLE [Executions].[PlannedExecution<StepExecutionBase>] DROP CONSTRAINT [FK_PlannedExecution<StepExecutionBase>_StepExecutionBase_WorkItemId];");
        db.ExecuteNonQuery("ALTER TABLE [Executions].[SensitiveValueMaskerState<WriteEventArgs>] DROP CONSTRAINT [FK_SensitiveValueMaskerState<WriteEventArgs>_SensitiveDataMaskState<WriteEventArgs>_SensitiveDataMaskStateId];");
        db.ExecuteNonQuery("ALTER TABLE [Executions].[StepsExecutionParallelSlot] DROP CONSTRAINT [FK_StepsExecutionParallelSlot_PlannedExecution<StepExecutionBase>_CurrentExecutionId];");
        db.ExecuteNonQuery("ALTER TABLE [Executions].[TaskLogState] DROP CONSTRAINT [FK_TaskLogState_SensitiveValueMaskerState<WriteEventArgs>_SensitiveValueMaskerStateId];");
        // Primary keys are dropped only after all ten foreign keys above are gone; each comes back
        // after the table rename under a name built from the new table name.
        db.ExecuteNonQuery("ALTER TABLE [Executions].[SensitiveValueMaskerState<WriteEventArgs>] DROP CONSTRAINT [PK_SensitiveValueMaskerState<WriteEventArgs>];");
        db.ExecuteNonQuery("ALTER TABLE [Executions].[SensitiveDataMaskState<WriteEventArgs>] DROP CONSTRAINT [PK_SensitiveDataMaskState<WriteEventArgs>];");
        db.ExecuteNonQuery("ALTER TABLE [Executions].[PlannedExecution<StepExecutionBase>] DROP CONSTRAINT [PK_PlannedExecution<StepExecutionBase>];");
        db.ExecuteNonQuery("ALTER TABLE [Executions].[PlannedExecution<MachineExecution>] DROP CONSTRAINT [PK_PlannedExecution<MachineExecution>];");
        db.ExecuteNonQuery("ALTER TABLE [Executions].[DeferredActionArgs<WriteEventArgs>] DROP CONSTRAINT [PK_DeferredActionArgs<WriteEventArgs>];");

        // Rename safe tables
        db.ExecuteNonQuery("EXEC sp_rename N'[Executions].[SensitiveValueMaskerState<WriteEventArgs>]', N'SensitiveValueMaskerState_WriteEventArgs';");
        // sp_rename takes a bare new name with no schema or brackets, so each table stays in the
        // Executions schema.
        db.ExecuteNonQuery("EXEC sp_rename N'[Executions].[SensitiveDataMaskState<WriteEventArgs>]', N'SensitiveDataMaskState_WriteEventArgs';");
        db.ExecuteNonQuery("EXEC sp_rename N'[Executions].[PlannedExecution<StepExecutionBase>]', N'PlannedExecution_StepExecutionBase';");
        db.ExecuteNonQuery("EXEC sp_rename N'[Executions].[PlannedExecution<MachineExecution>]', N'PlannedExecution_MachineExecution';");
        db.ExecuteNonQuery("EXEC sp_rename N'[Executions].[DeferredActionArgs<WriteEventArgs>]', N'DeferredActionArgs_WriteEventArgs';");

        // Index renames address their table by its new name, so they only work after the table
        // renames above; each index keeps its columns and only its name changes.
        db.ExecuteNonQuery("EXEC sp_rename N'[Executions].[SensitiveValueMaskerState_WriteEventArgs].[IX_SensitiveValueMaskerState<WriteEventArgs>_SensitiveDataMaskStateId]', N'IX_SensitiveValueMaskerState_WriteEventArgs_SensitiveDataMaskStateId', N'INDEX';");
        db.ExecuteNonQuery("EXEC sp_rename N'[Executions].[SensitiveValueMaskerState_WriteEventArgs].[IX_SensitiveValueMaskerState<WriteEventArgs>_ProcessExecutionId]', N'IX_SensitiveValueMaskerState_WriteEventArgs_ProcessExecutionId', N'INDEX';");
        db.ExecuteNonQuery("EXEC sp_rename N'[Executions].[SensitiveDataMaskState_WriteEventArgs].[IX_SensitiveDataMaskState<WriteEventArgs>_ProcessExecutionId]', N'IX_SensitiveDataMaskState_WriteEventArgs_ProcessExecutionId', N'INDEX';");
        db.ExecuteNonQuery("EXEC sp_rename N'[Executions].[PlannedExecution_StepExecutionBase].[IX_PlannedExecution<StepExecutionBase>_WorkItemId]', N'IX_PlannedExecution_StepExecutionBase_WorkItemId', N'INDEX';");
        db.ExecuteNonQuery("EXEC sp_rename N'[Executions].[PlannedExecution_StepExecutionBase].[IX_PlannedExecution<StepExecutionBase>_ProcessExecutionId]', N'IX_PlannedExecution_StepExecutionBase_ProcessExecutionId', N'INDEX';");
        db.ExecuteNonQuery("EXEC sp_rename N'[Executions].[PlannedExecution_StepExecutionBase].[IX_PlannedExecution<StepExecutionBase>_CurrentlyExecutingStepsExecutionId]', N'IX_PlannedExecution_StepExecutionBase_CurrentlyExecutingStepsExecutionId', N'INDEX';");
        db.ExecuteNonQuery("EXEC sp_rename N'[Executions].[PlannedExecution_MachineExecution].[IX_PlannedExecution<MachineExecution>_WorkItemId]', N'IX_PlannedExecution_MachineExecution_WorkItemId', N'INDEX';");
        db.ExecuteNonQuery("EXEC sp_rename N'[Executions].[PlannedExecution_MachineExecution].[IX_PlannedExecution<MachineExecution>_ProcessExecutionId]', N'IX_PlannedExecution_MachineExecution_ProcessExecutionId', N'INDEX';");
        db.ExecuteNonQuery("EXEC sp_rename N'[Executions].[PlannedExecution_MachineExecution].[IX_PlannedExecution<MachineExecution>_ParallelMachineExecutionId]', N'IX_PlannedExecution_MachineExecution_ParallelMachineExecutionId', N'INDEX';");
        // The column is renamed before the foreign keys are re-added, because the key added for
        // this table's SensitiveDataMaskStateId names the column by its new name; for example
        // SensitiveDataMaskState<WriteEventArgs>Id becomes SensitiveDataMaskStateId.
        db.ExecuteNonQuery("EXEC sp_rename N'[Executions].[DeferredActionArgs_WriteEventArgs].[SensitiveDataMaskState<WriteEventArgs>Id]', N'SensitiveDataMaskStateId', N'COLUMN';");
        // This index is addressed by its old name, which still holds the old column name; renaming
        // the column above does not rename indexes built on it.
        db.ExecuteNonQuery("EXEC sp_rename N'[Executions].[DeferredActionArgs_WriteEventArgs].[IX_DeferredActionArgs<WriteEventArgs>_SensitiveDataMaskState<WriteEventArgs>Id]', N'IX_DeferredActionArgs_WriteEventArgs_SensitiveDataMaskStateId', N'INDEX';");
        db.ExecuteNonQuery("EXEC sp_rename N'[Executions].[DeferredActionArgs_WriteEventArgs].[IX_DeferredActionArgs<WriteEventArgs>_ProcessExecutionId]', N'IX_DeferredActionArgs_WriteEventArgs_ProcessExecutionId', N'INDEX';");
        db.ExecuteNonQuery("EXEC sp_rename N'[Executions].[DeferredActionArgs_WriteEventArgs].[IX_DeferredActionArgs<WriteEventArgs>_ActionArgsId]', N'IX_DeferredActionArgs_WriteEventArgs_ActionArgsId', N'INDEX';");

        // Add back PK
        db.ExecuteNonQuery("ALTER TABLE [Executions].[SensitiveValueMaskerState_WriteEventArgs] ADD CONSTRAINT [PK_SensitiveValueMaskerState_WriteEventArgs] PRIMARY KEY ([Id]);");
        db.ExecuteNonQuery("ALTER TABLE [Executions].[SensitiveDataMaskState_WriteEventArgs] ADD CONSTRAINT [PK_SensitiveDataMaskState_WriteEventArgs] PRIMARY KEY ([Id]);");
        db.ExecuteNonQuery("ALTER TABLE [Executions].[PlannedExecution_StepExecutionBase] ADD CONSTRAINT [PK_PlannedExecution_StepExecutionBase] PRIMARY KEY ([Id]);");
        db.ExecuteNonQuery("ALTER TABLE [Executions].[PlannedExecution_MachineExecution] ADD CONSTRAINT [PK_PlannedExecution_MachineExecution] PRIMARY KEY ([Id]);");
        db.ExecuteNonQuery("ALTER TABLE [Executions].[DeferredActionArgs_WriteEventArgs] ADD CONSTRAINT [PK_DeferredActionArgs_WriteEventArgs] PRIMARY KEY ([Id]);");

        // Add back FKs
        db.ExecuteNonQuery("ALTER TABLE [Executions].[DeferredActionArgs_WriteEventArgs] ADD CONSTRAINT [FK_DeferredActionArgs_WriteEventArgs_SensitiveDataMaskState_WriteEventArgs_SensitiveDataMaskStateId] FOREIGN KEY ([SensitiveDataMaskStateId]) REFERENCES [Executions].[SensitiveDataMaskState_WriteEventArgs] ([Id]);");
        db.ExecuteNonQuery("ALTER TABLE [Executions].[DeferredActionArgs_WriteEventArgs] ADD CONSTRAINT [FK_DeferredActionArgs_WriteEventArgs_WriteEventArgs_ActionArgsId] FOREIGN KEY ([ActionArgsId]) REFERENCES [Executions].[WriteEventArgs] ([Id]);");
        db.ExecuteNonQuery("ALTER TABLE [Executions].[MachineExecutionParallelSlot] ADD CONSTRAINT [FK_MachineExecutionParallelSlot_PlannedExecution_MachineExecution_CurrentExecutionId] FOREIGN KEY ([CurrentExecutionId]) REFERENCES [Executions].[PlannedExecution_MachineExecution] ([Id]);");
        db.ExecuteNonQuery("ALTER TABLE [Executions].[PlannedExecution_MachineExecution] ADD CONSTRAINT [FK_PlannedExecution_MachineExecution_MachineExecution_WorkItemId] FOREIGN KEY ([WorkItemId]) REFERENCES [Executions].[MachineExecution] ([Id]);");
        db.ExecuteNonQuery("ALTER TABLE [Executions].[PlannedExecution_MachineExecution] ADD CONSTRAINT [FK_PlannedExecution_MachineExecution_ParallelMachineExecution_ParallelMachineExecutionId] FOREIGN KEY ([ParallelMachineExecutionId]) REFERENCES [Executions].[ParallelMachineExecution] ([Id]);");
        db.ExecuteNonQuery("ALTER TABLE [Executions].[PlannedExecution_StepExecutionBase] ADD CONSTRAINT [FK_PlannedExecution_StepExecutionBase_CurrentlyExecutingStepsExecution_CurrentlyExecutingStepsExecutionId] FOREIGN KEY ([CurrentlyExecutingStepsExecutionId]) REFERENCES [Executions].[CurrentlyExecutingStepsExecution] ([Id]);");
        db.ExecuteNonQuery("ALTER TABLE [Executions].[PlannedExecution_StepExecutionBase] ADD CONSTRAINT [FK_PlannedExecution_StepExecutionBase_StepExecutionBase_WorkItemId] FOREIGN KEY ([WorkItemId]) REFERENCES [Executions].[StepExecutionBase] ([Id]);");
        // This key references SensitiveDataMaskState_WriteEventArgs, whose primary key is added a
        // few steps above, so both tables in the chain must have keys before it runs.
        db.ExecuteNonQuery("ALTER TABLE [Executions].[SensitiveValueMaskerState_WriteEventArgs] ADD CONSTRAINT [FK_SensitiveValueMaskerState_WriteEventArgs_SensitiveDataMaskState_WriteEventArgs_SensitiveDataMaskStateId] FOREIGN KEY ([SensitiveDataMaskStateId]) REFERENCES [Executions].[SensitiveDataMaskState_WriteEventArgs] ([Id]);");
        db.ExecuteNonQuery("ALTER TABLE [Executions].[StepsExecutionParallelSlot] ADD CONSTRAINT [FK_StepsExecutionParallelSlot_PlannedExecution_StepExecutionBase_CurrentExecutionId] FOREIGN KEY ([CurrentExecutionId]) REFERENCES [Executions].[PlannedExecution_StepExecutionBase] ([Id]);");
        // TaskLogState points at the renamed SensitiveValueMaskerState_WriteEventArgs table by its
        // new name.
        db.ExecuteNonQuery("ALTER TABLE [Executions].[TaskLogState] ADD CONSTRAINT [FK_TaskLogState_SensitiveValueMaskerState_WriteEventArgs_SensitiveValueMaskerStateId] FOREIGN KEY ([SensitiveValueMaskerStateId]) REFERENCES [Executions].[SensitiveValueMaskerState_WriteEventArgs] ([Id]);");
    }
}
