/*
 * Reshapes dispatcher executions so each one points at a new guidance record. That record wraps a
 * retry record, which now holds the action executor link the dispatcher used to hold directly. The
 * SQL steps run in a fixed order: the old foreign key is dropped, the column and its index are
 * renamed, and the two new tables are created. Existing rows are then migrated into them, and only
 * after that are indexes and the new foreign key added. The export set is left unchanged.
 */
using DbUp.Engine.Output;
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;

namespace Octopus.Upgraders.UpgradeScripts;

public class Script0548GuidanceWithRetryExecution: UpgradeScript
{
    public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
    {
    }

    public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
    {
        // This has to come first, because the column's values are about to change from action
        // executor ids to guidance ids, which the old foreign key would reject.
        var updateScript = @"ALTER TABLE [Executions].[BaseDispatcherExecution] DROP CONSTRAINT [FK_BaseDispatcherExecution_BaseActionExecutorExecution_ActionExecutorExecutionId];
";
        commandExecutor.ExecuteNonQuery(updateScript);

        // sp_rename keeps the existing values, so until the migration below the renamed column
        // still holds action executor ids.
        updateScript = @"EXEC sp_rename N'[Executions].[BaseDispatcherExecution].[ActionExecutorExecutionId]', N'GuidanceForNewActionDispatcherExecutionId', N'COLUMN';
";
        commandExecutor.ExecuteNonQuery(updateScript);

        updateScript = @"EXEC sp_rename N'[Executions].[BaseDispatcherExecution].[IX_BaseDispatcherExecution_ActionExecutorExecutionId]', N'IX_BaseDispatcherExecution_GuidanceForNewActionDispatcherExecutionId', N'INDEX';
";
        commandExecutor.ExecuteNonQuery(updateScript);

        updateScript = @"ALTER TABLE [Executions].[BaseActionExecutorExecution] ADD [ActionHandlerName] nvarchar(max) NULL;
";
        commandExecutor.ExecuteNonQuery(updateScript);
        // Each retry row points back at an action executor through ActionExecutorExecutionId,
        // taking over the link the dispatcher column used to carry.
        updateScript = @"CREATE TABLE [Executions].[ActionRetryExecution] (
    [Id] uniqueidentifier NOT NULL,
    [MaximumRetries] int NOT NULL,
    [MinimumBackOffInSeconds] int NOT NULL,
    [ActionExecutorExecutionId] uniqueidentifier NULL,
    [RetryAttempts] int NOT NULL,
    [DataVersion] rowversion NOT NULL,
    [IsCompleted] bit NOT NULL,
    CONSTRAINT [PK_ActionRetryExecution] PRIMARY KEY ([Id]),
    CONSTRAINT [FK_ActionRetryExecution_BaseActionExecutorExecution_ActionExecutorExecutionId] FOREIGN KEY ([ActionExecutorExecutionId]) REFERENCES [Executions].[BaseActionExecutorExecution] ([Id])
);
";
        commandExecutor.ExecuteNonQuery(updateScript);

        // ExecutionId references the retry table created just above, so this statement has to
        // follow it.
        updateScript = @"CREATE TABLE [Executions].[GuidanceForNewActionDispatcherExecution] (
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
    CONSTRAINT [PK_GuidanceForNewActionDispatcherExecution] PRIMARY KEY ([Id]),
    CONSTRAINT [FK_GuidanceForNewActionDispatcherExecution_ActionRetryExecution_ExecutionId] FOREIGN KEY ([ExecutionId]) REFERENCES [Executions].[ActionRetryExecution] ([Id]),
    CONSTRAINT [FK_GuidanceForNewActionDispatcherExecution_BaseInterruptionExecution_InterruptionExecutionId] FOREIGN KEY ([InterruptionExecutionId]) REFERENCES [Executions].[BaseInterruptionExecution] ([Id])
);
";
        commandExecutor.ExecuteNonQuery(updateScript);

        // For each dispatcher with a non-null link, #temp_entries pairs the old executor id with a
        // fresh id. A completed retry row is inserted under that id (3 maximum retries, 3 seconds
        // back-off, 0 attempts) holding the executor id. A completed guidance row with placeholder
        // values is inserted pointing at it. The dispatcher column is then rewritten by joining
        // old executor id to temp row, and temp NewId to guidance ExecutionId. Example: executor E
        // gets retry R and guidance G, and the dispatcher's E becomes G.
        updateScript = @"SELECT GuidanceForNewActionDispatcherExecutionId, NEWID() as NewId INTO #temp_entries
FROM [Executions].[BaseDispatcherExecution]
WHERE GuidanceForNewActionDispatcherExecutionId IS NOT NULL

DECLARE @ActionRetryExecutionEntries TABLE (Id uniqueidentifier)
INSERT INTO [Executions].[ActionRetryExecution] (Id, MaximumRetries, MinimumBackOffInSeconds, ActionExecutorExecutionId, RetryAttempts, IsCompleted)
OUTPUT inserted.Id INTO @ActionRetryExecutionEntries
SELECT a.NewId, 3, 3, a.GuidanceForNewActionDispatcherExecutionId, 0, 1
FROM #temp_entries a

DECLARE @GuidanceForNewActionDispatcherExecutionEntries TABLE (Id uniqueidentifier, ExecutionId uniqueidentifier);
INSERT INTO [Executions].[GuidanceForNewActionDispatcherExecution] (Id, IsCompleted, ActionName, ActionIsRequiredToRun, ExecutionId, IsGuidanceEnabled, ServerTaskId, TaskLogCorrelationId, RelatedDocumentIds, InterruptionExecutionId, RetryCount)
OUTPUT inserted.Id, inserted.ExecutionId INTO @GuidanceForNewActionDispatcherExecutionEntries
SELECT NEWID(), 1, 'data-migration', 0, a.Id, 0, '', '', '', NULL, 0
FROM @ActionRetryExecutionEntries a

UPDATE [Executions].[BaseDispatcherExecution]
SET GuidanceForNewActionDispatcherExecutionId = ge.Id
FROM [Executions].[BaseDispatcherExecution] bde
JOIN #temp_entries te ON te.GuidanceForNewActionDispatcherExecutionId = bde.GuidanceForNewActionDispatcherExecutionId
JOIN @GuidanceForNewActionDispatcherExecutionEntries ge ON ge.ExecutionId = te.NewId

DROP TABLE #temp_entries;
";
        commandExecutor.ExecuteNonQuery(updateScript);

        // Indexes are built after the data load, one on each new foreign key column.
        updateScript = @"CREATE INDEX [IX_ActionRetryExecution_ActionExecutorExecutionId] ON [Executions].[ActionRetryExecution] ([ActionExecutorExecutionId]);
";
        commandExecutor.ExecuteNonQuery(updateScript);

        updateScript = @"CREATE INDEX [IX_GuidanceForNewActionDispatcherExecution_ExecutionId] ON [Executions].[GuidanceForNewActionDispatcherExecution] ([ExecutionId]);
";
        commandExecutor.ExecuteNonQuery(updateScript);

        updateScript = @"CREATE INDEX [IX_GuidanceForNewActionDispatcherExecution_InterruptionExecutionId] ON [Executions].[GuidanceForNewActionDispatcherExecution] ([InterruptionExecutionId]);
";
        commandExecutor.ExecuteNonQuery(updateScript);

        // Added last, once every non-null value in the column has been replaced by the id of an
        // existing guidance row.
        updateScript = @"ALTER TABLE [Executions].[BaseDispatcherExecution] ADD CONSTRAINT [FK_BaseDispatcherExecution_GuidanceForNewActionDispatcherExecution_GuidanceForNewActionDispatcherExecutionId] FOREIGN KEY ([GuidanceForNewActionDispatcherExecutionId]) REFERENCES [Executions].[GuidanceForNewActionDispatcherExecution] ([Id]);
";
        commandExecutor.ExecuteNonQuery(updateScript);
    }
}
