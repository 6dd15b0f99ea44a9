/*
 * Cancels each ServerTask on the V2Resilient pipeline that is still New, Queued, Executing or
 * Cancelling, then empties the NSB endpoint, delayed and subscription-routing tables; export sets
 * stay unchanged.
 */
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;

namespace Octopus.Upgraders.UpgradeScripts
{
    public class Script0532RenamingDeploymentExecutionEventsReadyForRunbookRuns : UpgradeScript
    {
        public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
        {
        }

        public override void UpgradeSql(IDbCommandExecutor commandExecutor, DbUp.Engine.Output.IUpgradeLog log)
        {
            commandExecutor.ExecuteNonQuery(@"UPDATE s 
SET s.State = 'Canceled'
FROM dbo.ServerTask s
WHERE s.State IN ('Executing', 'Cancelling', 'Queued', 'New') AND s.ExecutionPipeline = 'V2Resilient'
");
            // These deletes have no filter, so every row goes, not only rows tied to the tasks
            // cancelled above.
            commandExecutor.ExecuteNonQuery(@"delete from [NSB].[ExecutionsEndpoint]");
            commandExecutor.ExecuteNonQuery(@"delete from [NSB].[ExecutionsEndpoint.Delayed]");
            commandExecutor.ExecuteNonQuery(@"delete from [NSB].[CoreEndpoint]");
            commandExecutor.ExecuteNonQuery(@"delete from [NSB].[CoreEndpoint.Delayed]");
            commandExecutor.ExecuteNonQuery(@"delete from [NSB].[SubscriptionRouting]");
        }
    }
}
