/*
 * Adds an index on ServerTask ordered by StateOrder, then completion, start, weight and queue
 * time. It includes space, project, tenant and environment ids, so a task listing sorted and
 * filtered on those columns can be served from the index.
 */
using DbUp.Engine.Output;
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;

namespace Octopus.Upgraders.UpgradeScripts;

public class Script0508ListServerTasksIndex : UpgradeScript
{
    public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
    { }

    public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
    {
        commandExecutor.ExecuteNonQuery(@"CREATE INDEX [IX_ServerTask_ListServerTasks] ON [dbo].[ServerTask] (
    [StateOrder] ASC,
    [CompletedTime] DESC,
    [StartTime] DESC,
    [Weight] DESC,
    [QueueTime] ASC
) INCLUDE (
    [SpaceId],
    [ProjectId],
    [TenantId],
    [EnvironmentId]
)");
    }
}
