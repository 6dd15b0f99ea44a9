/*
 * Creates the DeprovisionDynamicEnvironmentForProjectTask table, which stores each task as JSON
 * with its space, a last-modified time and a business-process state. The export-set upgrade does
 * nothing.
 */
using DbUp.Engine.Output;
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;

namespace Octopus.Upgraders.UpgradeScripts;

public class Script0355CreateDeprovisionDynamicEnvironmentForProjectTaskTable : UpgradeScript
{
    public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
    {
    }

    public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
    {
        // Rows inserted without BusinessProcessState get 'InProgress'. Because NVARCHAR(10) is the
        // limit, any longer state value would be rejected. The index puts the newest LastModified
        // first and then orders by state. DataVersion is a timestamp the server updates on each
        // write.
        commandExecutor.ExecuteNonQuery(@"
CREATE TABLE [dbo].[DeprovisionDynamicEnvironmentForProjectTask] (
    [Id] [nvarchar](50) NOT NULL CONSTRAINT [PK_DeprovisionDynamicEnvironmentForProjectTask_Id] PRIMARY KEY CLUSTERED,
    [SpaceId] [nvarchar](50) NOT NULL,
    [JSON] [nvarchar](max) NOT NULL,
    [LastModified] [datetimeoffset](7) NOT NULL,
    [BusinessProcessState] NVARCHAR(10) NOT NULL CONSTRAINT DF_DeprovisionDynamicEnvironmentForProjectTask_BusinessProcessState DEFAULT 'InProgress',
    [DataVersion] [timestamp] NOT NULL
)
CREATE NONCLUSTERED INDEX [IX_DeprovisionDynamicEnvironmentForProjectTask_BusinessProcess] ON [dbo].[DeprovisionDynamicEnvironmentForProjectTask]
(
	[LastModified] DESC,
	[BusinessProcessState] ASC
)WITH (PAD_INDEX = OFF, STATISTICS_NORECOMPUTE = OFF, SORT_IN_TEMPDB = OFF, DROP_EXISTING = OFF, ONLINE = OFF, ALLOW_ROW_LOCKS = ON, ALLOW_PAGE_LOCKS = ON)
            ");
    }
}
