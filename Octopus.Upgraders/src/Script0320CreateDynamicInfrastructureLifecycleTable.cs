/*
 * Creates the DynamicInfrastructureLifecycle table, which holds one JSON document per row within a
 * space, and leaves the export set unchanged.
 */
using Octopus.Core.Initialization;
using DbUp.Engine.Output;
using Octopus.Upgraders.ExportSet;

namespace Octopus.Upgraders.UpgradeScripts;

public class Script0320CreateDynamicInfrastructureLifecycleTable : UpgradeScript
{
    public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
    {
    }

    public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
    {
        // New rows start in the 'InProgress' state unless one is given, and the state holds at
        // most 10 characters. DataVersion is a rowversion that changes on every write. Id is the
        // clustered primary key. The secondary index orders by LastModified, newest first, then by
        // BusinessProcessState, the same layout as the MachineHealthCheck table.
        commandExecutor.ExecuteNonQuery(@"
CREATE TABLE [dbo].[DynamicInfrastructureLifecycle] (
    [Id] [nvarchar](50) NOT NULL,
    [JSON] [nvarchar](max) NOT NULL,
    [SpaceId] [nvarchar](50) NOT NULL,
    [LastModified] [datetimeoffset](7) NOT NULL,
    [BusinessProcessState] NVARCHAR(10) NOT NULL CONSTRAINT DF_DynamicInfrastructureLifecycle_BusinessProcessState DEFAULT 'InProgress',
    [DataVersion] [timestamp] NOT NULL,
    CONSTRAINT [PK_DynamicInfrastructureLifecycle_Id] PRIMARY KEY CLUSTERED 
    (
        [Id] ASC
    ) WITH (PAD_INDEX = OFF, STATISTICS_NORECOMPUTE = OFF, IGNORE_DUP_KEY = OFF, ALLOW_ROW_LOCKS = ON, ALLOW_PAGE_LOCKS = ON)
)

CREATE NONCLUSTERED INDEX [IX_DynamicInfrastructureLifecycle_BusinessProcess] ON [dbo].[DynamicInfrastructureLifecycle]
(
	[LastModified] DESC,
	[BusinessProcessState] ASC
)WITH (PAD_INDEX = OFF, STATISTICS_NORECOMPUTE = OFF, SORT_IN_TEMPDB = OFF, DROP_EXISTING = OFF, ONLINE = OFF, ALLOW_ROW_LOCKS = ON, ALLOW_PAGE_LOCKS = ON)
");
    }
}
