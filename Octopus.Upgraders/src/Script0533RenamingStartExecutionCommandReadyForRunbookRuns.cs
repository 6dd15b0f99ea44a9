/*
 * Cancels V2Resilient server tasks still New, Queued, Executing or Cancelling, then clears all
 * rows from the NSB executions and core endpoint tables, their delayed tables and subscription
 * routing; export sets are untouched.
 */
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;

namespace Octopus.Upgraders.UpgradeScripts
{
    public class Script0533RenamingStartExecutionCommandReadyForRunbookRuns : UpgradeScript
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
            // Every row is removed with no filter, whatever task it relates to.
            commandExecutor.ExecuteNonQuery(@"delete from [NSB].[ExecutionsEndpoint]");
            commandExecutor.ExecuteNonQuery(@"delete from [NSB].[ExecutionsEndpoint.Delayed]");
            commandExecutor.ExecuteNonQuery(@"delete from [NSB].[CoreEndpoint]");
            commandExecutor.ExecuteNonQuery(@"delete from [NSB].[CoreEndpoint.Delayed]");
            commandExecutor.ExecuteNonQuery(@"delete from [NSB].[SubscriptionRouting]");
        }
    }
}
