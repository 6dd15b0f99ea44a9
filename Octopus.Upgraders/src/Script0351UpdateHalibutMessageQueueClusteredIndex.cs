/*
 * Rebuilds the SequenceNumber index on HalibutMessageQueueItem as a clustered index over four key
 * columns.
 */
using DbUp.Engine.Output;
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;

namespace Octopus.Upgraders.UpgradeScripts;

public class Script0351UpdateHalibutMessageQueueClusteredIndex : UpgradeScript
{
    public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
    {
    }

    public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
    {
        // The old index is dropped first because the new one reuses the same name.
        commandExecutor.ExecuteNonQuery(@"
DROP INDEX [IX_HalibutMessageQueueItem_SequenceNumber] ON [dbo].[HalibutMessageQueueItem]
");
        // The rows are now stored physically in Endpoint, Direction, SequenceNumber and RequestId
        // order.
        commandExecutor.ExecuteNonQuery(@"
CREATE CLUSTERED INDEX [IX_HalibutMessageQueueItem_SequenceNumber] ON [dbo].[HalibutMessageQueueItem]
(
	[Endpoint] ASC,
	[Direction] ASC,
	[SequenceNumber] ASC,
	[RequestId] ASC
)
");
    }
}
