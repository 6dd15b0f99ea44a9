/*
 * Moves queued messages for seven side-effect types from the ExecutionsEndpoint transport table to
 * LowDbUsageExecutionsEndpoint, then clears the routing subscriptions. The copy runs before the
 * delete, and both use the same WHERE filter, so each matched row is written to the new table
 * before it is removed from the old one. The two filter lists must stay identical.
 */
using DbUp.Engine.Output;
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;

namespace Octopus.Upgraders.UpgradeScripts
{
    public class Script0702MoveSideEffectsToLowDbEndpoint : UpgradeScript
    {
        public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
        {
            // Nothing to do
        }

        /// <summary>
        /// Messages are matched by substring search on the Headers text. Each copied row gets a
        /// fresh NEWID() as Id. REPLACE rewrites the reply-to header to the new endpoint name and
        /// keeps the text after the @ sign. Its pattern expects exactly one space after the colon.
        /// </summary>
        public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
        {
            // Copy existing messages to the new LowDb endpoint
            commandExecutor.ExecuteNonQuery(@"
INSERT INTO [NSB].[LowDbUsageExecutionsEndpoint] ([Id], [CorrelationId], [ReplyToAddress], [Recoverable], [Expires], [Headers], [Body])
SELECT
    NEWID(),
    [CorrelationId],
    [ReplyToAddress],
    [Recoverable],
    [Expires],
    REPLACE([Headers],
        '""NServiceBus.ReplyToAddress"": ""ExecutionsEndpoint@',
        '""NServiceBus.ReplyToAddress"": ""LowDbUsageExecutionsEndpoint@') as [Headers],
    [Body]
FROM [NSB].[ExecutionsEndpoint]
WHERE [Headers] LIKE '%RunPackageRetentionSideEffect%'
   OR [Headers] LIKE '%CleanDeploymentTargetSideEffect%'
   OR [Headers] LIKE '%LeaseWorkerSideEffect%'
   OR [Headers] LIKE '%LeaseWorkerForStepSideEffect%'
   OR [Headers] LIKE '%ReleaseWorkersSideEffect%'
   OR [Headers] LIKE '%ReleaseWorkerForStepSideEffect%'
   OR [Headers] LIKE '%RequestOidcTokensSideEffect%'");

            // Delete existing messages from the original endpoint table
            commandExecutor.ExecuteNonQuery(@"
DELETE FROM [NSB].[ExecutionsEndpoint]
WHERE [Headers] LIKE '%RunPackageRetentionSideEffect%'
   OR [Headers] LIKE '%CleanDeploymentTargetSideEffect%'
   OR [Headers] LIKE '%LeaseWorkerSideEffect%'
   OR [Headers] LIKE '%LeaseWorkerForStepSideEffect%'
   OR [Headers] LIKE '%ReleaseWorkersSideEffect%'
   OR [Headers] LIKE '%ReleaseWorkerForStepSideEffect%'
   OR [Headers] LIKE '%RequestOidcTokensSideEffect%'");

            // Delete SubscriptionRouting entries (resets routing subscriptions)
            commandExecutor.ExecuteNonQuery("DELETE FROM [NSB].[SubscriptionRouting]");
        }
    }
}
