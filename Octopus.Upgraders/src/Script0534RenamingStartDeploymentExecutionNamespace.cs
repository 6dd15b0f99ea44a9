/*
 * Sets unfinished V2Resilient server tasks (New, Queued, Executing, Cancelling) to Canceled, then
 * deletes all rows from the NSB endpoint, delayed and subscription-routing tables; export sets are
 * not changed.
 */
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;

namespace Octopus.Upgraders.UpgradeScripts
{
    public class Script0534RenamingStartDeploymentExecutionNamespace : UpgradeScript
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
            // No filter is applied, so these tables end empty regardless of pipeline.
            commandExecutor.ExecuteNonQuery(@"delete from [NSB].[ExecutionsEndpoint]");
            commandExecutor.ExecuteNonQuery(@"delete from [NSB].[ExecutionsEndpoint.Delayed]");
            commandExecutor.ExecuteNonQuery(@"delete from [NSB].[CoreEndpoint]");
            commandExecutor.ExecuteNonQuery(@"delete from [NSB].[CoreEndpoint.Delayed]");
            commandExecutor.ExecuteNonQuery(@"delete from [NSB].[SubscriptionRouting]");
        }
    }
}
