/*
 * Gives each deployment execution still lacking a task log state a new one, in one SQL batch; the
 * export-set step is empty. For each such row it inserts a SensitiveDataMaskState, a
 * SensitiveValueMaskerState pointing at that mask and a TaskLogState pointing at the masker, then
 * sets the row's TaskLogStateId.
 */
using DbUp.Engine.Output;
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;

namespace Octopus.Upgraders.UpgradeScripts
{
    public class Script0465BackfillDeploymentExecutionTaskLogState : UpgradeScript
    {
        public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
        {
        }

        public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
        {
            // The per-row GUID in the temp table links the steps: it becomes the mask state's Id,
            // so the final UPDATE can join execution to GUID to masker to task log state. Rows
            // that already have a value are not selected, so a second run touches only rows that
            // are still NULL.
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
        }
    }
}
