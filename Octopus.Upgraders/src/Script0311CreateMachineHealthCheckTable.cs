/*
 * Creates the MachineHealthCheck table in SQL and leaves the export set unchanged. Each row keeps
 * one JSON document next to the id of the machine it checks and the id of the server task that ran
 * the check.
 */
using Octopus.Core.Initialization;
using DbUp.Engine.Output;
using Octopus.Upgraders.ExportSet;

namespace Octopus.Upgraders.UpgradeScripts;

public class Script0311CreateMachineHealthCheckTable : UpgradeScript
{
    public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
    {
    }

    public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
    {
        // Rows inserted without a BusinessProcessState start as 'InProgress', and that column
        // holds at most 10 characters. DataVersion is a rowversion that SQL Server changes on
        // every write. Id is the clustered primary key. The secondary index sorts by LastModified,
        // newest first, and then by state.
        commandExecutor.ExecuteNonQuery(@"
CREATE TABLE [dbo].[MachineHealthCheck] (
    [Id] [nvarchar](50) NOT NULL,
    [JSON] [nvarchar](max) NOT NULL,
    [MachineId] [nvarchar](50) NOT NULL,
    [HealthCheckServerTaskId] [nvarchar](50) NOT NULL,
    [LastModified] [datetimeoffset](7) NOT NULL,
    [BusinessProcessState] NVARCHAR(10) NOT NULL CONSTRAINT DF_MachineHealthCheck_BusinessProcessState DEFAULT 'InProgress',
    [DataVersion] [timestamp] NOT NULL,
    CONSTRAINT [PK_MachineHealthCheck_Id] PRIMARY KEY CLUSTERED 
    (
        [Id] ASC
    ) WITH (PAD_INDEX = OFF, STATISTICS_NORECOMPUTE = OFF, IGNORE_DUP_KEY = OFF, ALLOW_ROW_LOCKS = ON, ALLOW_PAGE_LOCKS = ON)
)
CREATE NONCLUSTERED INDEX [IX_MachineHealthCheck_BusinessProcess] ON [dbo].[MachineHealthCheck]
(
	[LastModified] DESC,
	[BusinessProcessState] ASC
)WITH (PAD_INDEX = OFF, STATISTICS_NORECOMPUTE = OFF, SORT_IN_TEMPDB = OFF, DROP_EXISTING = OFF, ONLINE = OFF, ALLOW_ROW_LOCKS = ON, ALLOW_PAGE_LOCKS = ON)
            ");
    }
}
