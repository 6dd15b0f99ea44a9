/*
 * Creates the dbo.DeprovisionDynamicEnvironmentTask table on the SQL side only and leaves the
 * export set untouched. Each row holds its data as JSON, along with a space id, a last-modified
 * time and a business process state, and the table is indexed for lookups by recency and state.
 */
using DbUp.Engine;
using DbUp.Engine.Output;
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;

namespace Octopus.Upgraders.UpgradeScripts
{
    public class Script0356CreateDeprovisionDynamicEnvironmentTaskTable : UpgradeScript
    {
        public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
        {
            // Do nothing
        }

        /// <summary>
        /// BusinessProcessState becomes 'InProgress' when an insert leaves it out, and DataVersion
        /// is a timestamp (rowversion) column that SQL Server rewrites on every change to the row.
        /// </summary>
        public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
            => commandExecutor.ExecuteNonQuery(
                @"
CREATE TABLE [dbo].[DeprovisionDynamicEnvironmentTask] (
    [Id] [nvarchar](50) NOT NULL CONSTRAINT [PK_DeprovisionDynamicEnvironmentTask_Id] PRIMARY KEY CLUSTERED,
    [SpaceId] [nvarchar](50) NOT NULL,
    [JSON] [nvarchar](max) NOT NULL,
    [LastModified] [datetimeoffset](7) NOT NULL,
    [BusinessProcessState] NVARCHAR(10) NOT NULL CONSTRAINT DF_DeprovisionDynamicEnvironmentTask_BusinessProcessState DEFAULT 'InProgress',
    [DataVersion] [timestamp] NOT NULL
)
CREATE NONCLUSTERED INDEX [IX_DeprovisionDynamicEnvironmentTask_BusinessProcess] ON [dbo].[DeprovisionDynamicEnvironmentTask]
 (
 	[LastModified] DESC,
 	[BusinessProcessState] ASC
 )WITH (PAD_INDEX = OFF, STATISTICS_NORECOMPUTE = OFF, SORT_IN_TEMPDB = OFF, DROP_EXISTING = OFF, ONLINE = OFF, ALLOW_ROW_LOCKS = ON, ALLOW_PAGE_LOCKS = ON)
            ");
    }
}
