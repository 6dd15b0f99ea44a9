/*
 * Creates RunbookRunHistoryNew, a flat table with one row per runbook run. It stores names beside
 * the project, runbook, environment, snapshot and tenant ids, and is indexed for lookups on those
 * ids.
 */
using DbUp.Engine.Output;
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;

namespace Octopus.Upgraders.UpgradeScripts;

public class Script0384CreateRunbookRunHistoryNewTable : UpgradeScript
{
    /// <summary>
    /// Export sets need no change for this new table, so this method does nothing.
    /// </summary>
    public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
    {
    }

    public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
    {
        // The whole script runs as one batch. The table is created without keys, and the primary
        // key on RunbookRunId is then added as NONCLUSTERED so the clustered index can go on
        // StartTime and store rows in start order. StartTime is nullable and the clustered key is
        // not unique, so runs that have not started share the NULL key and equal start times get a
        // hidden uniquifier. Building the clustered index before the nonclustered ones avoids
        // rebuilding them afterwards. Each later index has one key column, and untenanted runs all
        // sit under NULL in the TenantId index. IsPublished has no default, so every insert must
        // supply it.
        commandExecutor.ExecuteNonQuery(@"CREATE TABLE [dbo].[RunbookRunHistoryNew](
	[RunbookRunId] [nvarchar](50) NOT NULL,
	[RunbookRunName] [nvarchar](200) NOT NULL,
	[ProjectId] [nvarchar](50) NOT NULL,
	[ProjectName] [nvarchar](200) NOT NULL,
	[ProjectSlug] [nvarchar](210) NOT NULL,
	[RunbookId] [nvarchar](50) NOT NULL,
	[RunbookName] [nvarchar](200) NOT NULL,
	[EnvironmentId] [nvarchar](50) NOT NULL,
	[EnvironmentName] [nvarchar](200) NOT NULL,
	[RunbookSnapshotId] [nvarchar](150) NOT NULL,
	[RunbookSnapshotName] [nvarchar](200) NOT NULL,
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
	[SpaceId] [nvarchar](50) NOT NULL,
	[IsPublished] [bit] NOT NULL
) ON [PRIMARY]

ALTER TABLE [dbo].[RunbookRunHistoryNew] ADD  CONSTRAINT [PK_RunbookRunHistoryNew_RunbookRunId] PRIMARY KEY NONCLUSTERED 
(
	[RunbookRunId] ASC
)WITH (PAD_INDEX = OFF, STATISTICS_NORECOMPUTE = OFF, SORT_IN_TEMPDB = OFF, IGNORE_DUP_KEY = OFF, ONLINE = OFF, ALLOW_ROW_LOCKS = ON, ALLOW_PAGE_LOCKS = ON) ON [PRIMARY]
 
CREATE CLUSTERED INDEX [IX_RunbookRunHistoryNew_StartTime] ON [dbo].[RunbookRunHistoryNew]
(
	[StartTime] ASC
)WITH (PAD_INDEX = OFF, STATISTICS_NORECOMPUTE = OFF, SORT_IN_TEMPDB = OFF, DROP_EXISTING = OFF, ONLINE = OFF, ALLOW_ROW_LOCKS = ON, ALLOW_PAGE_LOCKS = ON) ON [PRIMARY]

CREATE NONCLUSTERED INDEX [IX_RunbookRunHistoryNew_SpaceId] ON [dbo].[RunbookRunHistoryNew]
(
	[SpaceId] ASC
)WITH (PAD_INDEX = OFF, STATISTICS_NORECOMPUTE = OFF, SORT_IN_TEMPDB = OFF, DROP_EXISTING = OFF, ONLINE = OFF, ALLOW_ROW_LOCKS = ON, ALLOW_PAGE_LOCKS = ON) ON [PRIMARY]

CREATE NONCLUSTERED INDEX [IX_RunbookRunHistoryNew_ProjectId] ON [dbo].[RunbookRunHistoryNew]
(
	[ProjectId] ASC
)WITH (PAD_INDEX = OFF, STATISTICS_NORECOMPUTE = OFF, SORT_IN_TEMPDB = OFF, DROP_EXISTING = OFF, ONLINE = OFF, ALLOW_ROW_LOCKS = ON, ALLOW_PAGE_LOCKS = ON) ON [PRIMARY]

CREATE NONCLUSTERED INDEX [IX_RunbookRunHistoryNew_TenantId] ON [dbo].[RunbookRunHistoryNew]
(
	[TenantId] ASC
)WITH (PAD_INDEX = OFF, STATISTICS_NORECOMPUTE = OFF, SORT_IN_TEMPDB = OFF, DROP_EXISTING = OFF, ONLINE = OFF, ALLOW_ROW_LOCKS = ON, ALLOW_PAGE_LOCKS = ON) ON [PRIMARY]

CREATE NONCLUSTERED INDEX [IX_RunbookRunHistoryNew_EnvironmentId] ON [dbo].[RunbookRunHistoryNew]
(
	[EnvironmentId] ASC
)WITH (PAD_INDEX = OFF, STATISTICS_NORECOMPUTE = OFF, SORT_IN_TEMPDB = OFF, DROP_EXISTING = OFF, ONLINE = OFF, ALLOW_ROW_LOCKS = ON, ALLOW_PAGE_LOCKS = ON) ON [PRIMARY]

CREATE NONCLUSTERED INDEX [IX_RunbookRunHistoryNew_RunbookId] ON [dbo].[RunbookRunHistoryNew]
(
	[RunbookId] ASC
)WITH (PAD_INDEX = OFF, STATISTICS_NORECOMPUTE = OFF, SORT_IN_TEMPDB = OFF, DROP_EXISTING = OFF, ONLINE = OFF, ALLOW_ROW_LOCKS = ON, ALLOW_PAGE_LOCKS = ON) ON [PRIMARY]

CREATE NONCLUSTERED INDEX [IX_RunbookRunHistoryNew_RunbookSnapshotId] ON [dbo].[RunbookRunHistoryNew]
(
	[RunbookSnapshotId] ASC
)WITH (PAD_INDEX = OFF, STATISTICS_NORECOMPUTE = OFF, SORT_IN_TEMPDB = OFF, DROP_EXISTING = OFF, ONLINE = OFF, ALLOW_ROW_LOCKS = ON, ALLOW_PAGE_LOCKS = ON) ON [PRIMARY]

");
    }
}
