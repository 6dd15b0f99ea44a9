/*
 * Rebuilds IX_Interruption_TaskId so that it also includes BlockConcurrentTasks and Status,
 * letting queries by TaskId read those columns from the index.
 */
using DbUp.Engine.Output;
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;

namespace Octopus.Upgraders.UpgradeScripts;

public class Script0506IncludeStatusInInterruptionTaskIdIndex : UpgradeScript
{
    public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
    { }

    public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
    {
        // DROP_EXISTING requires an index with this name to be present already; without it the
        // statement fails.
        commandExecutor.ExecuteNonQuery("""
            CREATE NONCLUSTERED INDEX [IX_Interruption_TaskId] ON [dbo].[Interruption] ([TaskId] ASC)
            INCLUDE ([BlockConcurrentTasks], [Status])
            WITH (DROP_EXISTING = ON);
            """); //uses drop existing to avoid deleting an existing reference in a foreign key constraint.
    }
}
