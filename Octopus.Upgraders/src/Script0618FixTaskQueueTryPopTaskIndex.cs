/*
 * Rebuilds the ServerTask pop-task index with State leading, then Weight descending and QueueTime
 * ascending, and the remaining filter columns carried as included columns.
 */
using DbUp.Engine.Output;
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;

namespace Octopus.Upgraders.UpgradeScripts;

public class Script0618FixTaskQueueTryPopTaskIndex : UpgradeScript
{
    public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
    {
        // No export set migration is required.
    }

    public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
    {
        // The DROP must come before the CREATE because both use the same index name. DROP INDEX
        // without IF EXISTS raises an error if the index is absent, so this relies on the index
        // already existing.
        var createIndexSql =
            @"DROP INDEX [IX_ServerTask_TaskQueue_PopTask] ON [dbo].[ServerTask];

CREATE NONCLUSTERED INDEX [IX_ServerTask_TaskQueue_PopTask] ON [dbo].[ServerTask]
(
    -- The query primarily filters on State (looking for 'Queued') so it's crucial to start the index with this
    [State],
    -- The query sorts by Weight (descending) then QueueTime. The sort can be avoided entirely by storing the index in that order
    [Weight] DESC,
    [QueueTime] ASC
)
INCLUDE
(
    -- Include the rest of the columns included in the filter after the sort columns so we can narrow down the
    -- set of rows as much as possible before performing the key lookup (i.e. loading the rest of the columns)
    [SpaceId],
    [ConcurrencyTag],
    [ServerNodeId]
)";

        commandExecutor.ExecuteNonQuery(createIndexSql);
    }
}
