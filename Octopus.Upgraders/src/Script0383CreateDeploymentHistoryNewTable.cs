/*
 * Creates DeploymentHistoryNew, a flat table with one row per deployment that stores names beside
 * their ids. It indexes the table for lookups by space, project, tenant, environment, release and
 * start time.
 */
using DbUp.Engine.Output;
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;

namespace Octopus.Upgraders.UpgradeScripts;

public class Script0383CreateDeploymentHistoryNewTable : UpgradeScript
{
    public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
    {
    }

    public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
    {
        // Everything runs as one batch, in order. The primary key on DeploymentId is declared
        // NONCLUSTERED so that the table's only clustered index can go on StartTime, which stores
        // rows in the order deployments started. That clustered key is neither unique nor NOT
        // NULL: deployments that have not started share the NULL key at the front of the ascending
        // order, and SQL Server adds a hidden uniquifier to rows with the same StartTime. Each
        // nonclustered index has a single key column. TenantId is nullable, so untenanted
        // deployments all fall under NULL in its index.
        commandExecutor.ExecuteNonQuery(@"
CREATE TABLE [dbo].[DeploymentHistoryNew](
	[DeploymentId] [nvarchar](50) NOT NULL,
	[DeploymentName] [nvarchar](200) NOT NULL,
	[ProjectId] [nvarchar](50) NOT NULL,
	[ProjectName] [nvarchar](200) NOT NULL,
	[ProjectSlug] [nvarchar](210) NOT NULL,
	[EnvironmentId] [nvarchar](50) NOT NULL,
	[EnvironmentName] [nvarchar](200) NOT NULL,
	[ReleaseId] [nvarchar](150) NOT NULL,
	[ReleaseVersion] [nvarchar](349) NOT NULL,
	[TaskId] [nvarchar](50) NOT NULL,
	[TaskState] [nvarchar](50) NOT NULL,
	[Created] [datetimeoffset](7) NOT NULL,
	[QueueTime] [datetimeoffset](7) NOT NULL,
	[StartTime] [datetimeoffset](7) NULL,
	[CompletedTime] [datetimeoffset](7) NULL,
	[DurationSeconds] [int] NULL,
	[DeployedBy] [nvarchar](200) NULL,
	[TenantId] [nvarchar](50) NULL,
	[TenantName] [nvarchar](200) NULL,
	[ChannelId] [nvarchar](50) NULL,
	[ChannelName] [nvarchar](200) NULL,
	[SpaceId] [nvarchar](50) NOT NULL,
 CONSTRAINT [PK_DeploymentHistoryNew_DeploymentId] PRIMARY KEY NONCLUSTERED 
(
	[DeploymentId] ASC
)WITH (PAD_INDEX = OFF, STATISTICS_NORECOMPUTE = OFF, IGNORE_DUP_KEY = OFF, ALLOW_ROW_LOCKS = ON, ALLOW_PAGE_LOCKS = ON) ON [PRIMARY]
) ON [PRIMARY]


CREATE NONCLUSTERED INDEX [IX_DeploymentHistoryNew_SpaceId] ON [dbo].[DeploymentHistoryNew]
(
	[SpaceId] ASC
)WITH (PAD_INDEX = OFF, STATISTICS_NORECOMPUTE = OFF, SORT_IN_TEMPDB = OFF, DROP_EXISTING = OFF, ONLINE = OFF, ALLOW_ROW_LOCKS = ON, ALLOW_PAGE_LOCKS = ON) ON [PRIMARY]

CREATE NONCLUSTERED INDEX [IX_DeploymentHistoryNew_ProjectId] ON [dbo].[DeploymentHistoryNew]
(
	[ProjectId] ASC
)WITH (PAD_INDEX = OFF, STATISTICS_NORECOMPUTE = OFF, SORT_IN_TEMPDB = OFF, DROP_EXISTING = OFF, ONLINE = OFF, ALLOW_ROW_LOCKS = ON, ALLOW_PAGE_LOCKS = ON) ON [PRIMARY]

CREATE NONCLUSTERED INDEX [IX_DeploymentHistoryNew_TenantId] ON [dbo].[DeploymentHistoryNew]
(
	[TenantId] ASC
)WITH (PAD_INDEX = OFF, STATISTICS_NORECOMPUTE = OFF, SORT_IN_TEMPDB = OFF, DROP_EXISTING = OFF, ONLINE = OFF, ALLOW_ROW_LOCKS = ON, ALLOW_PAGE_LOCKS = ON) ON [PRIMARY]

CREATE NONCLUSTERED INDEX [IX_DeploymentHistoryNew_EnvironmentId] ON [dbo].[DeploymentHistoryNew]
(
	[EnvironmentId] ASC
)WITH (PAD_INDEX = OFF, STATISTICS_NORECOMPUTE = OFF, SORT_IN_TEMPDB = OFF, DROP_EXISTING = OFF, ONLINE = OFF, ALLOW_ROW_LOCKS = ON, ALLOW_PAGE_LOCKS = ON) ON [PRIMARY]

CREATE NONCLUSTERED INDEX [IX_DeploymentHistoryNew_ReleaseId] ON [dbo].[DeploymentHistoryNew]
(
	[ReleaseId] ASC
)WITH (PAD_INDEX = OFF, STATISTICS_NORECOMPUTE = OFF, SORT_IN_TEMPDB = OFF, DROP_EXISTING = OFF, ONLINE = OFF, ALLOW_ROW_LOCKS = ON, ALLOW_PAGE_LOCKS = ON) ON [PRIMARY]

CREATE CLUSTERED INDEX [IX_DeploymentHistoryNew_StartTime] ON [dbo].[DeploymentHistoryNew]
(
	[StartTime] ASC
)WITH (PAD_INDEX = OFF, STATISTICS_NORECOMPUTE = OFF, SORT_IN_TEMPDB = OFF, DROP_EXISTING = OFF, ONLINE = OFF, ALLOW_ROW_LOCKS = ON, ALLOW_PAGE_LOCKS = ON) ON [PRIMARY]
    

            ");
    }
}
