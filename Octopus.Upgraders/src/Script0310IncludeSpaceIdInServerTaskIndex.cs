/*
 * Rebuilds the IX_ServerTask_BusinessProcess index on ServerTask with SpaceId as its leading
 * column. The export set is left unchanged.
 */
using DbUp.Engine.Output;
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;

namespace Octopus.Upgraders.UpgradeScripts;

class Script0310IncludeSpaceIdInServerTaskIndex : UpgradeScript
{
    public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
    {
    }

    public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
    {
        // IF EXISTS lets the drop succeed whether or not the index is present.
        commandExecutor.ExecuteNonQuery(@"DROP INDEX IF EXISTS [IX_ServerTask_BusinessProcess] ON [dbo].[ServerTask]");

        // With SpaceId leading, queries filtered by space can seek on this index. LastModified now
        // sorts ascending and BusinessProcessState comes last.
        commandExecutor.ExecuteNonQuery(@"
CREATE NONCLUSTERED INDEX [IX_ServerTask_BusinessProcess] ON [dbo].[ServerTask]
(
    [SpaceId] ASC,
	[LastModified] ASC,
	[BusinessProcessState] ASC
)WITH (PAD_INDEX = OFF, STATISTICS_NORECOMPUTE = OFF, SORT_IN_TEMPDB = OFF, DROP_EXISTING = OFF, ONLINE = OFF, ALLOW_ROW_LOCKS = ON, ALLOW_PAGE_LOCKS = ON)
");
    }
}
