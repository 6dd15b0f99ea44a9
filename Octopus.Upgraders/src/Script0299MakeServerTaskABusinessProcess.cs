/*
 * Adds a BusinessProcessState column to ServerTask and an index over LastModified and that state.
 * The export set is left unchanged.
 */
using DbUp.Engine.Output;
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;

namespace Octopus.Upgraders.UpgradeScripts;

public class Script0299MakeServerTaskABusinessProcess : UpgradeScript
{
    public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
    {
    }

    public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
    {
        // NOT NULL can be added to a table that already has rows because the named default fills
        // every existing row with 'InProgress'.
        commandExecutor.ExecuteNonQuery(@"
ALTER TABLE dbo.ServerTask ADD
	BusinessProcessState NVARCHAR(10) NOT NULL CONSTRAINT DF_ServerTask_BusinessProcessState DEFAULT 'InProgress'
");
        // Runs after the ALTER because the index refers to the new column.
        commandExecutor.ExecuteNonQuery(@"
CREATE NONCLUSTERED INDEX [IX_ServerTask_BusinessProcess] ON [dbo].[ServerTask]
(
	[LastModified] DESC,
	[BusinessProcessState] ASC
)WITH (PAD_INDEX = OFF, STATISTICS_NORECOMPUTE = OFF, SORT_IN_TEMPDB = OFF, DROP_EXISTING = OFF, ONLINE = OFF, ALLOW_ROW_LOCKS = ON, ALLOW_PAGE_LOCKS = ON)
");
    }
}
