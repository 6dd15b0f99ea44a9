/*
 * Adds log correlation ids to step, machine and Calamari executions, and gives every Calamari and
 * deployment execution a task log state of its own. The Calamari foreign key to TaskLogState is
 * dropped first, deployment executions gain a nullable TaskLogStateId, and each row lacking a
 * state is backfilled with its own new chain of state rows. The Calamari column is then made NOT
 * NULL, and both tables get an index and a foreign key to TaskLogState; the statements rely on
 * this order.
 */
using DbUp.Engine.Output;
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;

namespace Octopus.Upgraders.UpgradeScripts
{
    public class Script0464StoreLogCorrelationIds : UpgradeScript
    {
        public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
        {
        }

        public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
        {
            // Dropped so that the Calamari TaskLogStateId column can be altered further down; it
            // is re-created, with ON DELETE CASCADE, near the end.
            commandExecutor.ExecuteNonQuery("ALTER TABLE [Executions].[CalamariExecution] DROP CONSTRAINT [FK_CalamariExecution_TaskLogState_TaskLogStateId];");
            // A NOT NULL column can only be added to a populated table with a default; existing
            // rows get N''.
            commandExecutor.ExecuteNonQuery("ALTER TABLE [Executions].[StepExecution] ADD [LogCorrelationId] nvarchar(max) NOT NULL CONSTRAINT DF_StepExecution_LogCorrelationId DEFAULT N'';");
            commandExecutor.ExecuteNonQuery("ALTER TABLE [Executions].[MachineExecution] ADD [LogCorrelationId] nvarchar(max) NOT NULL CONSTRAINT DF_MachineExecution_LogCorrelationId DEFAULT N'';");
            // Left nullable in this script; only the Calamari column is later tightened to NOT
            // NULL.
            commandExecutor.ExecuteNonQuery("ALTER TABLE [Executions].[DeploymentExecutions] ADD [TaskLogStateId] nvarchar(450) NULL;");
            // Each Calamari row without a state gets a GUID that becomes the Id of a new
            // SensitiveDataMaskState; a new SensitiveValueMaskerState points at that mask and a
            // new TaskLogState at the masker. OUTPUT clauses keep the new ids so the UPDATE can
            // join row to GUID to masker to task log state. Example: three NULL rows add three
            // rows to each state table, one chain per execution.
            commandExecutor.ExecuteNonQuery(@"SELECT Id, NEWID() as NewId INTO #calamari_entries
FROM [Executions].[CalamariExecution]
WHERE TaskLogStateId IS NULL;

DECLARE @NewSensitiveDataMask TABLE (Id nvarchar(450));
INSERT INTO [Executions].[SensitiveDataMaskState<WriteEventArgs>] (Id, LastSearchPath)
OUTPUT inserted.Id INTO @NewSensitiveDataMask
SELECT a.NewId, ''
FROM #calamari_entries a;

DECLARE @NewSensitiveValueMaskerState TABLE (Id nvarchar(450), SensitiveDataMaskStateId nvarchar(450));
INSERT INTO [Executions].[SensitiveValueMaskerState<WriteEventArgs>] (Id, SensitiveValues, SensitiveDataMaskStateId)
OUTPUT inserted.Id, inserted.SensitiveDataMaskStateId INTO @NewSensitiveValueMaskerState
SELECT NEWID(), '', a.Id
FROM @NewSensitiveDataMask a;

DECLARE @NewTaskLogState TABLE (Id nvarchar(450), SensitiveValueMaskerStateId nvarchar(450));
INSERT INTO [Executions].[TaskLogState] (Id, SensitiveValueMaskerStateId)
OUTPUT inserted.Id, inserted.SensitiveValueMaskerStateId INTO @NewTaskLogState
SELECT NEWID(), a.Id
FROM @NewSensitiveValueMaskerState a;

UPDATE [Executions].[CalamariExecution]
SET TaskLogStateId = tls.Id
FROM [Executions].[CalamariExecution] ce
JOIN #calamari_entries ceEntries ON ceEntries.Id = ce.Id
JOIN @NewSensitiveValueMaskerState svm ON svm.SensitiveDataMaskStateId = ceEntries.NewId
JOIN @NewTaskLogState tls ON tls.SensitiveValueMaskerStateId = svm.Id

DROP TABLE #calamari_entries;");
            // Same backfill for deployment executions, using the column added above; rows that
            // already have a state are skipped.
            commandExecutor.ExecuteNonQuery(@"SELECT Id, NEWID() as NewId INTO #deployment_entries
FROM [Executions].[DeploymentExecutions]
WHERE TaskLogStateId IS NULL;

DECLARE @NewSensitiveDataMask TABLE (Id nvarchar(450));
INSERT INTO [Executions].[SensitiveDataMaskState<WriteEventArgs>] (Id, LastSearchPath)
OUTPUT inserted.Id INTO @NewSensitiveDataMask
SELECT a.NewId, ''
FROM #deployment_entries a;

DECLARE @NewSensitiveValueMaskerState TABLE (Id nvarchar(450), SensitiveDataMaskStateId nvarchar(450));
INSERT INTO [Executions].[SensitiveValueMaskerState<WriteEventArgs>] (Id, SensitiveValues, SensitiveDataMaskStateId)
OUTPUT inserted.Id, inserted.SensitiveDataMaskStateId INTO @NewSensitiveValueMaskerState
SELECT NEWID(), '', a.Id
FROM @NewSensitiveDataMask a;

DECLARE @NewTaskLogState TABLE (Id nvarchar(450), SensitiveValueMaskerStateId nvarchar(450));
INSERT INTO [Executions].[TaskLogState] (Id, SensitiveValueMaskerStateId)
OUTPUT inserted.Id, inserted.SensitiveValueMaskerStateId INTO @NewTaskLogState
SELECT NEWID(), a.Id
FROM @NewSensitiveValueMaskerState a;

UPDATE [Executions].[DeploymentExecutions]
SET TaskLogStateId = tls.Id
FROM [Executions].[DeploymentExecutions] de
JOIN #deployment_entries deEntries ON deEntries.Id = de.Id
JOIN @NewSensitiveValueMaskerState svm ON svm.SensitiveDataMaskStateId = deEntries.NewId
JOIN @NewTaskLogState tls ON tls.SensitiveValueMaskerStateId = svm.Id

DROP TABLE #deployment_entries;");
            // ALTER COLUMN cannot change an indexed column, so the index is dropped and rebuilt
            // around it; any default is dropped by its catalog name, and rows still NULL get N''
            // so that the NOT NULL change can succeed.
            commandExecutor.ExecuteNonQuery(@"DROP INDEX [IX_CalamariExecution_TaskLogStateId] ON [Executions].[CalamariExecution];
DECLARE @var0 sysname;
SELECT @var0 = [d].[name]
FROM [sys].[default_constraints] [d]
INNER JOIN [sys].[columns] [c] ON [d].[parent_column_id] = [c].[column_id] AND [d].[parent_object_id] = [c].[object_id]
WHERE ([d].[parent_object_id] = OBJECT_ID(N'[Executions].[CalamariExecution]') AND [c].[name] = N'TaskLogStateId');
IF @var0 IS NOT NULL EXEC(N'ALTER TABLE [Executions].[CalamariExecution] DROP CONSTRAINT [' + @var0 + '];');
UPDATE [Executions].[CalamariExecution] SET [TaskLogStateId] = N'' WHERE [TaskLogStateId] IS NULL;
ALTER TABLE [Executions].[CalamariExecution] ALTER COLUMN [TaskLogStateId] nvarchar(450) NOT NULL;
ALTER TABLE [Executions].[CalamariExecution] ADD CONSTRAINT DF_CalamariExecution_TaskLogStateId DEFAULT N'' FOR [TaskLogStateId];
CREATE INDEX [IX_CalamariExecution_TaskLogStateId] ON [Executions].[CalamariExecution] ([TaskLogStateId]);");
            commandExecutor.ExecuteNonQuery("ALTER TABLE [Executions].[CalamariExecution] ADD [LogCorrelationId] nvarchar(max) NOT NULL CONSTRAINT DF_CalamariExecution_LogCorrelationId DEFAULT N'';");
            commandExecutor.ExecuteNonQuery("CREATE INDEX [IX_DeploymentExecutions_TaskLogStateId] ON [Executions].[DeploymentExecutions] ([TaskLogStateId]);");
            // Re-creates the key dropped at the start; deleting a TaskLogState row also deletes
            // the Calamari executions that reference it.
            commandExecutor.ExecuteNonQuery("ALTER TABLE [Executions].[CalamariExecution] ADD CONSTRAINT [FK_CalamariExecution_TaskLogState_TaskLogStateId] FOREIGN KEY ([TaskLogStateId]) REFERENCES [Executions].[TaskLogState] ([Id]) ON DELETE CASCADE;");
            // Without a cascade, a TaskLogState still referenced by a deployment execution cannot
            // be deleted.
            commandExecutor.ExecuteNonQuery("ALTER TABLE [Executions].[DeploymentExecutions] ADD CONSTRAINT [FK_DeploymentExecutions_TaskLogState_TaskLogStateId] FOREIGN KEY ([TaskLogStateId]) REFERENCES [Executions].[TaskLogState] ([Id]);");
        }
    }
}
