/*
 * Creates the ProvisionDynamicEnvironmentTask table, which stores each task as JSON with its
 * space, a last-modified time and a business-process state. The export-set upgrade does nothing.
 */
using DbUp.Engine.Output;
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;

namespace Octopus.Upgraders.UpgradeScripts;

public class Script0351CreateProvisionDynamicEnvironmentTaskTable : UpgradeScript
{
    public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
    {
    }

    public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
    {
        // BusinessProcessState defaults to 'InProgress' when an insert leaves it out. The index
        // sorts by LastModified newest first and then by state, so recent rows can be read in
        // order without sorting. DataVersion is a timestamp column that the server updates on each
        // write.
        commandExecutor.ExecuteNonQuery(@"
CREATE TABLE [dbo].[ProvisionDynamicEnvironmentTask] (
    [Id] [nvarchar](50) NOT NULL CONSTRAINT [PK_ProvisionDynamicEnvironmentTask_Id] PRIMARY KEY CLUSTERED,
    [SpaceId] [nvarchar](50) NOT NULL,
    [JSON] [nvarchar](max) NOT NULL,
    [LastModified] [datetimeoffset](7) NOT NULL,
    [BusinessProcessState] NVARCHAR(10) NOT NULL CONSTRAINT DF_ProvisionDynamicEnvironmentTask_BusinessProcessState DEFAULT 'InProgress',
    [DataVersion] [timestamp] NOT NULL
)
CREATE NONCLUSTERED INDEX [IX_ProvisionDynamicEnvironmentTask_BusinessProcess] ON [dbo].[ProvisionDynamicEnvironmentTask]
(
	[LastModified] DESC,
	[BusinessProcessState] ASC
)WITH (PAD_INDEX = OFF, STATISTICS_NORECOMPUTE = OFF, SORT_IN_TEMPDB = OFF, DROP_EXISTING = OFF, ONLINE = OFF, ALLOW_ROW_LOCKS = ON, ALLOW_PAGE_LOCKS = ON)
            ");
    }
}
