/*
 * Adds a nonclustered index on VariableSet keyed by IsFrozen, then SpaceId, then OwnerId. Export
 * sets are not changed.
 */
using DbUp.Engine.Output;
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;

namespace Octopus.Upgraders.UpgradeScripts;

public class Script0390AddIndexOnVariableSetTable : UpgradeScript
{
    public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
    {
    }

    public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
    {
        // Key order matters: the index can narrow on IsFrozen first, then SpaceId, then OwnerId. A
        // query that filters only on OwnerId cannot seek on it.
        commandExecutor.ExecuteNonQuery(@"
CREATE NONCLUSTERED INDEX [IX_VariableSet_IsFrozen_SpaceId_OwnerId] ON [dbo].[VariableSet]
 (
 	[IsFrozen] ASC,
 	[SpaceId] ASC,
 	[OwnerId] ASC
 ) WITH (PAD_INDEX = OFF, STATISTICS_NORECOMPUTE = OFF, SORT_IN_TEMPDB = OFF, DROP_EXISTING = OFF, ONLINE = OFF, ALLOW_ROW_LOCKS = ON, ALLOW_PAGE_LOCKS = ON)
");
    }
}
