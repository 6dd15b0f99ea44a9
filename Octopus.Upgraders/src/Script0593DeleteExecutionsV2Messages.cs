/*
 * Stops the V2Resilient execution pipeline's pending work and clears its queued messages. It first
 * marks unfinished tasks of that pipeline as Canceled. It then empties the execution endpoint
 * queues, their delayed queues and subscription routing. Finally it removes only matching messages
 * from the shared core queues.
 */
using DbUp.Engine.Output;
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;

namespace Octopus.Upgraders.UpgradeScripts;

public class Script0593DeleteExecutionsV2Messages : UpgradeScript
{
    public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
    {
    }

    public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
    {
        // Only tasks in the four listed non-final states change; tasks already finished or on
        // another pipeline keep their state.
        commandExecutor.ExecuteNonQuery(@"UPDATE s 
SET s.State = 'Canceled'
FROM dbo.ServerTask s
WHERE s.State IN ('Executing', 'Cancelling', 'Queued', 'New') AND s.ExecutionPipeline = 'V2Resilient'
");
        // These tables are emptied completely, with no filter on message content.
        commandExecutor.ExecuteNonQuery("DELETE FROM [NSB].[ExecutionsEndpoint]");
        commandExecutor.ExecuteNonQuery("DELETE FROM [NSB].[ExecutionsEndpoint.Delayed]");
        commandExecutor.ExecuteNonQuery("DELETE FROM [NSB].[AtMostOnceExecutionsEndpoint]");
        commandExecutor.ExecuteNonQuery("DELETE FROM [NSB].[AtMostOnceExecutionsEndpoint.Delayed]");
        commandExecutor.ExecuteNonQuery("DELETE FROM [NSB].[LowDbUsageExecutionsEndpoint]");
        commandExecutor.ExecuteNonQuery("DELETE FROM [NSB].[LowDbUsageExecutionsEndpoint.Delayed]");
        commandExecutor.ExecuteNonQuery("DELETE FROM [NSB].[SubscriptionRouting]");
        // CoreEndpoint carries other traffic too, so rows are deleted only when their headers
        // contain one of the listed names anywhere, as LIKE with % on both sides matches a
        // substring.
        commandExecutor.ExecuteNonQuery(@"
DELETE FROM [NSB].[CoreEndpoint]
where headers like '%Octopus.Server.ExecutionsV2.MessageContracts.ServiceBus%'
or headers like '%LogCalamariTimedOperationSideEffect%'
or headers like '%LogCalamariDeploymentMetricSideEffect%'
or headers like '%ProcessScriptOutputActionsSideEffect%'
or headers like '%EnsureTaskIsCancelledCommand%'");
        // Same filter applied to the delayed copy of the core queue, so deferred messages of these
        // types are removed as well.
        commandExecutor.ExecuteNonQuery(@"
DELETE FROM [NSB].[CoreEndpoint.Delayed]
where headers like '%Octopus.Server.ExecutionsV2.MessageContracts.ServiceBus%'
or headers like '%LogCalamariTimedOperationSideEffect%'
or headers like '%LogCalamariDeploymentMetricSideEffect%'
or headers like '%ProcessScriptOutputActionsSideEffect%'
or headers like '%EnsureTaskIsCancelledCommand%'");
    }
}
