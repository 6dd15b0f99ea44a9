/*
 * Extends the Executions schema with tables that hold script output filter state and task log
 * state, and links them to existing execution rows. UpgradeSql adds two nullable id columns to
 * ScriptExecution and CalamariExecution and creates six state tables. It then indexes every
 * foreign key column, and only after that adds the two foreign keys from the execution tables,
 * because each must reference a table that already exists. UpgradeExportSet does nothing, so
 * export sets pass through unchanged.
 */
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;

namespace Octopus.Upgraders.UpgradeScripts;

public class Script0460AddStatesForScriptOutputHandling : UpgradeScript
{
    public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
    {
    }

    public override void UpgradeSql(IDbCommandExecutor commandExecutor, DbUp.Engine.Output.IUpgradeLog log)
    {
        // Both new columns are nullable, so existing execution rows stay valid with no state
        // attached. At nvarchar(450) they stay within SQL Server's 900-byte index key limit, so
        // they can be indexed and referenced below.
        commandExecutor.ExecuteNonQuery("ALTER TABLE [Executions].[ScriptExecution] ADD [ScriptOutputFilterStateId] nvarchar(450) NULL;");
        commandExecutor.ExecuteNonQuery("ALTER TABLE [Executions].[CalamariExecution] ADD [TaskLogStateId] nvarchar(450) NULL;");
        // Each of the three output streams keeps its own buffer text and integer state column, all
        // NOT NULL, so an insert must supply every pair; only the Debug, Error and Output int
        // columns may be NULL.
        commandExecutor.ExecuteNonQuery("CREATE TABLE [Executions].[ScriptOutputFilterState] (\n    [Id] nvarchar(450) NOT NULL,\n    [Debug] int NULL,\n    [Error] int NULL,\n    [Output] int NULL,\n    [OutputState_BufferString] nvarchar(max) NOT NULL,\n    [OutputState_State] int NOT NULL,\n    [DebugState_BufferString] nvarchar(max) NOT NULL,\n    [DebugState_State] int NOT NULL,\n    [ErrorState_BufferString] nvarchar(max) NOT NULL,\n    [ErrorState_State] int NOT NULL,\n    CONSTRAINT [PK_ScriptOutputFilterState] PRIMARY KEY ([Id])\n);");
        commandExecutor.ExecuteNonQuery("CREATE TABLE [Executions].[SensitiveDataMaskState<WriteEventArgs>] (\n    [Id] nvarchar(450) NOT NULL,\n    [LastSearchPath] nvarchar(max) NULL,\n    CONSTRAINT [PK_SensitiveDataMaskState<WriteEventArgs>] PRIMARY KEY ([Id])\n);");

        commandExecutor.ExecuteNonQuery("CREATE TABLE [Executions].[SensitiveValueMaskerState<WriteEventArgs>] (\n    [Id] nvarchar(450) NOT NULL,\n    [SensitiveValues] nvarchar(max) NOT NULL,\n    CONSTRAINT [PK_SensitiveValueMaskerState<WriteEventArgs>] PRIMARY KEY ([Id])\n);");

        commandExecutor.ExecuteNonQuery("CREATE TABLE [Executions].[WriteEventArgs] (\n    [Id] nvarchar(450) NOT NULL,\n    [CorrelationId] nvarchar(max) NOT NULL,\n    [Category] int NOT NULL,\n    [ProgressPercentage] int NOT NULL,\n    CONSTRAINT [PK_WriteEventArgs] PRIMARY KEY ([Id])\n);");

        // Created after SensitiveValueMaskerState<WriteEventArgs> because its inline foreign key
        // references that table; the link column is nullable, so a task log state may have no
        // masker state.
        commandExecutor.ExecuteNonQuery("CREATE TABLE [Executions].[TaskLogState] (\n    [Id] nvarchar(450) NOT NULL,\n    [SensitiveValueMaskerStateId] nvarchar(450) NULL,\n    CONSTRAINT [PK_TaskLogState] PRIMARY KEY ([Id]),\n    CONSTRAINT [FK_TaskLogState_SensitiveValueMaskerState<WriteEventArgs>_SensitiveValueMaskerStateId] FOREIGN KEY ([SensitiveValueMaskerStateId]) REFERENCES [Executions].[SensitiveValueMaskerState<WriteEventArgs>] ([Id])\n);");

        // Created last of the tables since it references three of them; each link column is
        // nullable, and [Order] is bracketed because ORDER is a reserved word in T-SQL.
        commandExecutor.ExecuteNonQuery("CREATE TABLE [Executions].[DeferredActionArgs<WriteEventArgs>] (\n    [Id] nvarchar(450) NOT NULL,\n    [SerialisedText] nvarchar(max) NOT NULL,\n    [ActionArgsId] nvarchar(450) NULL,\n    [Order] int NOT NULL,\n    [SensitiveDataMaskState<WriteEventArgs>Id] nvarchar(450) NULL,\n    [SensitiveValueMaskerState<WriteEventArgs>Id] nvarchar(450) NULL,\n    CONSTRAINT [PK_DeferredActionArgs<WriteEventArgs>] PRIMARY KEY ([Id]),\n    CONSTRAINT [FK_DeferredActionArgs<WriteEventArgs>_SensitiveDataMaskState<WriteEventArgs>_SensitiveDataMaskState<WriteEventArgs>Id] FOREIGN KEY ([SensitiveDataMaskState<WriteEventArgs>Id]) REFERENCES [Executions].[SensitiveDataMaskState<WriteEventArgs>] ([Id]),\n    CONSTRAINT [FK_DeferredActionArgs<WriteEventArgs>_SensitiveValueMaskerState<WriteEventArgs>_SensitiveValueMaskerState<WriteEventArgs>Id] FOREIGN KEY ([SensitiveValueMaskerState<WriteEventArgs>Id]) REFERENCES [Executions].[SensitiveValueMaskerState<WriteEventArgs>] ([Id]),\n    CONSTRAINT [FK_DeferredActionArgs<WriteEventArgs>_WriteEventArgs_ActionArgsId] FOREIGN KEY ([ActionArgsId]) REFERENCES [Executions].[WriteEventArgs] ([Id])\n);");

        // SQL Server does not index foreign key columns by itself, so each link column gets an
        // index for joins and for the reference checks made when a referenced row is deleted.
        commandExecutor.ExecuteNonQuery("CREATE INDEX [IX_ScriptExecution_ScriptOutputFilterStateId] ON [Executions].[ScriptExecution] ([ScriptOutputFilterStateId]);");
        commandExecutor.ExecuteNonQuery("CREATE INDEX [IX_CalamariExecution_TaskLogStateId] ON [Executions].[CalamariExecution] ([TaskLogStateId]);");
        commandExecutor.ExecuteNonQuery("CREATE INDEX [IX_DeferredActionArgs<WriteEventArgs>_ActionArgsId] ON [Executions].[DeferredActionArgs<WriteEventArgs>] ([ActionArgsId]);");
        commandExecutor.ExecuteNonQuery("CREATE INDEX [IX_DeferredActionArgs<WriteEventArgs>_SensitiveDataMaskState<WriteEventArgs>Id] ON [Executions].[DeferredActionArgs<WriteEventArgs>] ([SensitiveDataMaskState<WriteEventArgs>Id]);");
        commandExecutor.ExecuteNonQuery("CREATE INDEX [IX_DeferredActionArgs<WriteEventArgs>_SensitiveValueMaskerState<WriteEventArgs>Id] ON [Executions].[DeferredActionArgs<WriteEventArgs>] ([SensitiveValueMaskerState<WriteEventArgs>Id]);");
        commandExecutor.ExecuteNonQuery("CREATE INDEX [IX_TaskLogState_SensitiveValueMaskerStateId] ON [Executions].[TaskLogState] ([SensitiveValueMaskerStateId]);");
        // These two constraints come last because ScriptOutputFilterState and TaskLogState must
        // exist first; neither uses ON DELETE CASCADE, so a state row that an execution still
        // references cannot be deleted.
        commandExecutor.ExecuteNonQuery("ALTER TABLE [Executions].[CalamariExecution] ADD CONSTRAINT [FK_CalamariExecution_TaskLogState_TaskLogStateId] FOREIGN KEY ([TaskLogStateId]) REFERENCES [Executions].[TaskLogState] ([Id]);");
        commandExecutor.ExecuteNonQuery("ALTER TABLE [Executions].[ScriptExecution] ADD CONSTRAINT [FK_ScriptExecution_ScriptOutputFilterState_ScriptOutputFilterStateId] FOREIGN KEY ([ScriptOutputFilterStateId]) REFERENCES [Executions].[ScriptOutputFilterState] ([Id]);");
    }
}
