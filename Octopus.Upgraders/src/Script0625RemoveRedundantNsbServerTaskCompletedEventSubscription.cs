/*
 * Deletes the NSB subscription-routing row that links ExecutionsEndpoint to
 * ServerTaskCompletedEvent. Export sets are untouched.
 */
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;

namespace Octopus.Upgraders.UpgradeScripts
{
    public class Script0625RemoveRedundantNsbServerTaskCompletedEventSubscription : UpgradeScript
    {
        public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
        {
        }

        public override void UpgradeSql(IDbCommandExecutor commandExecutor, DbUp.Engine.Output.IUpgradeLog log)
        {
            // Remove the redundant NSB subscription to the ServerTaskCompletedEvent.
            commandExecutor.ExecuteNonQuery("""
                DELETE FROM [NSB].[SubscriptionRouting]
                WHERE [Endpoint] = 'ExecutionsEndpoint'
                  AND [Topic] = 'Octopus.Core.MessageContracts.ServiceBus.ServerTaskCompletedEvent'
                """);
        }
    }
}
