using DbUp.Engine.Output;
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;

namespace Octopus.Upgraders.UpgradeScripts
{
    /// <summary>
    /// Back-fills CompletedTime for ServerTask records that were previously considered finished (state = TimedOut)
    /// but have no CompletedTime. After this upgrade, TimedOut is an in-progress state and tasks should no longer
    /// appear in the dashboard, but existing TimedOut tasks without CompletedTime will still surface via the old
    /// filter query until this runs.
    ///
    /// Records are only updated, not deleted. LastModified is used as a best available approximation for CompletedTime,
    /// since it is the last time anything changed on the record.
    /// </summary>
    public class Script0723SetCompletedTimeForTimedOutServerTasks : UpgradeScript
    {
        public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
        {
            //Nothing to export
        }

        public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
        {
            // Only TimedOut tasks with no CompletedTime are touched, so running this again changes
            // nothing.
            commandExecutor.ExecuteNonQuery(
@"UPDATE [dbo].[ServerTask]
SET CompletedTime = LastModified
WHERE CompletedTime IS NULL
  AND State = 'TimedOut'");
        }
    }
}
