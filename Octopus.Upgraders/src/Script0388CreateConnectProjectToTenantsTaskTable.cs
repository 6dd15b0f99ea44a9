/*
 * Creates the ConnectProjectToTenantsTask table, which stores each task as JSON within a space. A
 * BusinessProcessState column defaults to 'InProgress', and an index supports lookups by recency
 * and state. Script0389 later adds a ProjectId column to this table.
 */
using DbUp.Engine.Output;
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;

namespace Octopus.Upgraders.UpgradeScripts
{
    public class Script0388CreateConnectProjectToTenantsTaskTable : UpgradeScript
    {
        public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
        {
        }

        public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
        {
            // Inserts that omit BusinessProcessState get 'InProgress'. NVARCHAR(10) caps any state
            // value at ten characters. The index keys on LastModified descending first, so the
            // newest rows come first within it, with state as the second key.
            commandExecutor.ExecuteNonQuery(@"
CREATE TABLE [dbo].[ConnectProjectToTenantsTask] (
    [Id] [nvarchar](50) NOT NULL CONSTRAINT [PK_ConnectProjectToTenantsTask_Id] PRIMARY KEY CLUSTERED,
    [SpaceId] [nvarchar](50) NOT NULL,
    [JSON] [nvarchar](max) NOT NULL,
    [LastModified] [datetimeoffset](7) NOT NULL,
    [BusinessProcessState] NVARCHAR(10) NOT NULL CONSTRAINT DF_ConnectProjectToTenantsTask_BusinessProcessState DEFAULT 'InProgress',
    [DataVersion] [timestamp] NOT NULL
)
CREATE NONCLUSTERED INDEX [IX_ConnectProjectToTenantsTask_BusinessProcess] ON [dbo].[ConnectProjectToTenantsTask]
 (
 	[LastModified] DESC,
 	[BusinessProcessState] ASC
 ) WITH (PAD_INDEX = OFF, STATISTICS_NORECOMPUTE = OFF, SORT_IN_TEMPDB = OFF, DROP_EXISTING = OFF, ONLINE = OFF, ALLOW_ROW_LOCKS = ON, ALLOW_PAGE_LOCKS = ON)
            ");
        }
    }
}
