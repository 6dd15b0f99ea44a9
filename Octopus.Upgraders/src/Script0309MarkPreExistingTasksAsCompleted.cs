/*
 * Backfills ServerTask.LastModified from the task JSON and marks tasks in a final state as
 * Completed. The export set is left unchanged.
 */
using DbUp.Engine.Output;
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;

namespace Octopus.Upgraders.UpgradeScripts;

class Script0309MarkPreExistingTasksAsCompleted : UpgradeScript
{
    public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
    {
    }

    public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
    {
        // The first update replaces the default minimum date only where the JSON has
        // LastUpdatedTime. The second update marks Success, Canceled, Failed and TimedOut tasks as
        // Completed. All other tasks keep the column default of InProgress.
        commandExecutor.ExecuteNonQuery(@"
UPDATE [ServerTask] 
SET [LastModified] = JSON_VALUE([JSON],'$.LastUpdatedTime')
WHERE [LastModified] = '0001-01-01 00:00:00.0000000 +00:00' AND JSON_VALUE([JSON],'$.LastUpdatedTime') IS NOT NUll

UPDATE ServerTask
SET BusinessProcessState='Completed'
WHERE State IN ('Success', 'Canceled', 'Failed', 'TimedOut')
");
    }
}
