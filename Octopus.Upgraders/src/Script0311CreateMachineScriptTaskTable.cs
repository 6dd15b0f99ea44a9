/*
 * Creates the MachineScriptTask table, which holds one JSON document per row for a machine, and
 * leaves the export set unchanged.
 */
using Octopus.Core.Initialization;
using DbUp.Engine.Output;
using Octopus.Upgraders.ExportSet;

namespace Octopus.Upgraders.UpgradeScripts;

public class Script0311CreateMachineScriptTaskTable : UpgradeScript
{
    public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
    {
    }

    public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
    {
        // No primary key is declared here, so the nonclustered index on LastModified descending
        // and BusinessProcessState is the table's only index. Rows that give no state start as
        // 'InProgress'.
        commandExecutor.ExecuteNonQuery(@"
CREATE TABLE [dbo].[MachineScriptTask] (
    [Id] [nvarchar](50) NOT NULL,
    [JSON] [nvarchar](max) NOT NULL,
    [MachineId] [nvarchar](50) NOT NULL,
    [LastModified] [datetimeoffset](7) NOT NULL,
    [BusinessProcessState] NVARCHAR(10) NOT NULL CONSTRAINT DF_MachineScriptTask_BusinessProcessState DEFAULT 'InProgress',
    [DataVersion] [timestamp] NOT NULL
)
CREATE NONCLUSTERED INDEX [IX_MachineScriptTask_BusinessProcess] ON [dbo].[MachineScriptTask]
(
	[LastModified] DESC,
	[BusinessProcessState] ASC
)WITH (PAD_INDEX = OFF, STATISTICS_NORECOMPUTE = OFF, SORT_IN_TEMPDB = OFF, DROP_EXISTING = OFF, ONLINE = OFF, ALLOW_ROW_LOCKS = ON, ALLOW_PAGE_LOCKS = ON)
            ");
    }
}
