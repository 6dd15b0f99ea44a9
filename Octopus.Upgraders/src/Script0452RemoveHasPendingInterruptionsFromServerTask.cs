/*
 * Removes the HasPendingInterruptions column from ServerTask. The Dashboard and
 * MultiTenancyDashboard views are first rewritten to compute that flag from pending Interruption
 * rows. Next, three ServerTask indexes are dropped and recreated with definitions that don't name
 * the column, and only then is the column dropped. UpgradeSql runs these batches, each held as a
 * SQL constant, in that order.
 */
using System;
using DbUp.Engine.Output;
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;

namespace Octopus.Upgraders.UpgradeScripts;

public class Script0452RemoveHasPendingInterruptionsFromServerTask : UpgradeScript
{
    /// <summary>
    /// The recreated IX_ServerTask_Common names HasPendingInterruptions neither in its keys nor in
    /// its INCLUDE list. The DROP has no existence check, so the batch fails if the index is
    /// missing.
    /// </summary>
    const string DropAndCreateServerTaskCommonIndexCommand =
        """
        PRINT(N'ServerTask - Drop IX_ServerTask_Common index')

        DROP INDEX [IX_ServerTask_Common] ON [dbo].[ServerTask]

        PRINT(N'ServerTask - Create IX_ServerTask_Common INDEX')

        CREATE NONCLUSTERED INDEX [IX_ServerTask_Common] ON [dbo].[ServerTask]
        (
            [State] ASC,
            [Name] ASC,
            [ProjectId] ASC,
            [EnvironmentId] ASC,
            [TenantId] ASC,
            [Id] ASC
        )
        INCLUDE([Description],[QueueTime],[StartTime],[CompletedTime],[ConcurrencyTag],[HasWarningsOrErrors],[DurationSeconds],[ServerNodeId]) WITH (PAD_INDEX = OFF, STATISTICS_NORECOMPUTE = OFF, SORT_IN_TEMPDB = OFF, DROP_EXISTING = OFF, ONLINE = OFF, ALLOW_ROW_LOCKS = ON, ALLOW_PAGE_LOCKS = ON) ON [PRIMARY]
        """;

    /// <summary>
    /// Recreates the index ordered by QueueTime first, then State, ConcurrencyTag and ServerNodeId;
    /// its INCLUDE list covers the task's other columns, JSON among them, but not
    /// HasPendingInterruptions.
    /// </summary>
    const string DropAndCreateServerTaskTaskQueuePopTaskIndexCommand =
        """
        PRINT(N'ServerTask - Drop IX_ServerTask_TaskQueue_PopTask index')

        DROP INDEX [IX_ServerTask_TaskQueue_PopTask] ON [dbo].[ServerTask]

        PRINT(N'ServerTask - Create IX_ServerTask_TaskQueue_PopTask INDEX')

        CREATE NONCLUSTERED INDEX [IX_ServerTask_TaskQueue_PopTask] ON [dbo].[ServerTask]
        (
            [QueueTime] ASC,
            [State] ASC,
            [ConcurrencyTag] ASC,
            [ServerNodeId] ASC
        )
        INCLUDE([Name],[Description],[StartTime],[CompletedTime],[ErrorMessage],[HasWarningsOrErrors],[ProjectId],[EnvironmentId],[TenantId],[DurationSeconds],[JSON]) WITH (PAD_INDEX = OFF, STATISTICS_NORECOMPUTE = OFF, SORT_IN_TEMPDB = OFF, DROP_EXISTING = OFF, ONLINE = OFF, ALLOW_ROW_LOCKS = ON, ALLOW_PAGE_LOCKS = ON) ON [PRIMARY]

        """;

    /// <summary>
    /// Recreates IX_ServerTask_SpaceIdName on SpaceId and Name with State included, again with no
    /// reference to the column that is dropped later.
    /// </summary>
    const string DropAndCreateServerTaskSpaceIdNameIndexCommand =
        """
        PRINT(N'ServerTask - Drop IX_ServerTask_SpaceIdName index')

        DROP INDEX [IX_ServerTask_SpaceIdName] ON [dbo].[ServerTask]

        PRINT(N'ServerTask - Create IX_ServerTask_SpaceIdName INDEX')

        CREATE NONCLUSTERED INDEX [IX_ServerTask_SpaceIdName] ON [dbo].[ServerTask]
        (
        	[SpaceId] ASC,
        	[Name] ASC
        )
        INCLUDE([State]) WITH (PAD_INDEX = OFF, STATISTICS_NORECOMPUTE = OFF, SORT_IN_TEMPDB = OFF, DROP_EXISTING = OFF, ONLINE = OFF, ALLOW_ROW_LOCKS = ON, ALLOW_PAGE_LOCKS = ON) ON [PRIMARY]

        """;

    /// <summary>
    /// For each environment and project, returns the newest deployment as 'C' and the newest
    /// successful one other than it as 'P', skipping deployments whose task was canceled or
    /// cancelling before it started. The 'P' branch excludes the current deployment by a left join
    /// to the rank-1 rows, keeping unmatched ones; its ROW_NUMBER runs after the WHERE.
    /// HasPendingInterruptions is 1 when any Interruption for the task has Status 'Pending', else
    /// 0. Example: D3 executing, D2 and D1 successful, newest first: C is D3, P is D2; had D3 been
    /// canceled before starting, C is D2, P is D1.
    /// </summary>
    const string AlterDashboardViewCommand =
        """
        ALTER VIEW [dbo].[Dashboard] AS
        SELECT
           d.Id AS Id,
           d.Created AS Created,
           d.ProjectId AS ProjectId,
           d.EnvironmentId AS EnvironmentId,
           d.ReleaseId AS ReleaseId,
           d.TaskId AS TaskId,
           d.ChannelId AS ChannelId,
           d.SpaceId AS SpaceId,
           CurrentOrPrevious,
           t.[State] AS [State],
           ISNULL(COALESCE((
               SELECT TOP 1 CONVERT(bit, 1)
               FROM Interruption I
               WHERE I.TaskId = t.Id AND I.[Status] = 'Pending'
           ), CONVERT(bit, 0)), 0) AS HasPendingInterruptions,
           t.HasWarningsOrErrors AS HasWarningsOrErrors,
           t.ErrorMessage AS ErrorMessage,
           t.QueueTime AS QueueTime,
           t.StartTime AS StartTime,
           t.CompletedTime AS CompletedTime,
           r.[Version] AS [Version]
        FROM
        (
           SELECT
               'C' AS CurrentOrPrevious,
               d.Id AS Id,
               d.Created AS Created,
               d.ProjectId AS ProjectId,
               d.EnvironmentId AS EnvironmentId,
               d.ReleaseId AS ReleaseId,
               d.TaskId AS TaskId,
               d.ChannelId AS ChannelId,
               d.SpaceId AS SpaceId,
               ROW_NUMBER() OVER (PARTITION BY d.EnvironmentId, d.ProjectId ORDER BY Created DESC) AS [Rank]
           FROM [Deployment] d
           INNER JOIN [ServerTask] t
           ON t.Id = d.TaskId
               AND t.SpaceId = d.SpaceId
           WHERE NOT ((t.State = 'Canceled' OR t.State = 'Cancelling') AND t.StartTime IS NULL)
           UNION
           SELECT
               'P' AS CurrentOrPrevious,
               d.Id AS Id,
               d.Created AS Created,
               d.ProjectId AS ProjectId,
               d.EnvironmentId AS EnvironmentId,
               d.ReleaseId AS ReleaseId,
               d.TaskId AS TaskId,
               d.ChannelId AS ChannelId,
               d.SpaceId AS SpaceId,
               ROW_NUMBER() OVER (PARTITION BY d.EnvironmentId, d.ProjectId ORDER BY Created DESC) AS [Rank]
           FROM [Deployment] d
           INNER JOIN [ServerTask] t
           ON t.Id = d.TaskId
               AND t.SpaceId = d.SpaceId
           LEFT HASH JOIN
           (
               SELECT
                   Id,
                   SpaceId
               FROM
               (
                   SELECT
                       d.Id AS Id,
                       d.SpaceId AS SpaceId,
                       ROW_NUMBER() OVER (PARTITION BY d.EnvironmentId, d.ProjectId ORDER BY Created DESC) AS [Rank]
                   FROM [Deployment] d
                   INNER JOIN [ServerTask] t
                   ON t.Id = d.TaskId
                       AND t.SpaceId = d.SpaceId
                   WHERE NOT ((t.State = 'Canceled' OR t.State = 'Cancelling') AND t.StartTime IS NULL)
               ) AS LatestDeployment
               WHERE [Rank] = 1
           ) AS l
           ON d.Id = l.Id
               AND d.SpaceId = l.SpaceId
           WHERE t.State = 'Success'
               AND l.Id IS NULL
        ) AS d
        INNER JOIN [ServerTask] t
        ON t.Id = d.TaskId
           AND t.SpaceId = d.SpaceId
        INNER JOIN [Release] r
        ON r.Id = d.ReleaseId
           AND r.SpaceId = d.SpaceId
        WHERE ([Rank] = 1 AND CurrentOrPrevious = 'P') OR ([Rank] = 1 AND CurrentOrPrevious = 'C')

        """;

    /// <summary>
    /// Uses the same 'C' and 'P' selection as the Dashboard view, but ranks per environment,
    /// project and tenant, so each tenant gets its own current and previous deployment. Here the
    /// current deployment is excluded with NOT IN over the rank-1 ids, and the joins match on Id
    /// alone, without SpaceId. HasPendingInterruptions is computed from pending Interruption rows
    /// in the same way.
    /// </summary>
    const string AlterMultiTenancyDashboardViewCommand =
        """
        ALTER VIEW [dbo].[MultiTenancyDashboard] AS
        SELECT
           d.Id AS Id,
           d.Created AS Created,
           d.ProjectId AS ProjectId,
           d.EnvironmentId AS EnvironmentId,
           d.ReleaseId AS ReleaseId,
           d.TenantId AS TenantId,
           d.TaskId AS TaskId,
           d.ChannelId AS ChannelId,
           d.SpaceId AS SpaceId,
           CurrentOrPrevious,
           t.[State] AS [State],
           ISNULL(COALESCE((
            	SELECT TOP 1 CONVERT(bit, 1)
            	FROM Interruption I
            	WHERE I.TaskId = t.Id AND I.[Status] = 'Pending'
           ), CONVERT(bit, 0)), 0) AS HasPendingInterruptions,
           t.HasWarningsOrErrors AS HasWarningsOrErrors,
           t.ErrorMessage AS ErrorMessage,
           t.QueueTime AS QueueTime,
           t.StartTime AS StartTime,
           t.CompletedTime AS CompletedTime,
           r.[Version] AS [Version]
        FROM
        (
           SELECT
            	'C' AS CurrentOrPrevious,
            	d.Id AS Id,
            	d.Created AS Created,
            	d.ProjectId AS ProjectId,
            	d.EnvironmentId AS EnvironmentId,
            	d.ReleaseId AS ReleaseId,
            	d.TenantId AS TenantId,
            	d.TaskId AS TaskId,
            	d.ChannelId AS ChannelId,
            	d.SpaceId AS SpaceId,
            	ROW_NUMBER() OVER (PARTITION BY d.EnvironmentId, d.ProjectId, d.TenantId ORDER BY Created DESC) AS [Rank]
           FROM [Deployment] d
           INNER JOIN [ServerTask] t
           ON t.Id = d.TaskId
           WHERE NOT ((t.State = 'Canceled' OR t.State = 'Cancelling') AND t.StartTime IS NULL)
           UNION
           SELECT
            	'P' AS CurrentOrPrevious,
            	d.Id AS Id,
            	d.Created AS Created,
            	d.ProjectId AS ProjectId,
            	d.EnvironmentId AS EnvironmentId,
            	d.ReleaseId AS ReleaseId,
            	d.TenantId AS TenantId,
            	d.TaskId AS TaskId,
            	d.ChannelId AS ChannelId,
            	d.SpaceId AS SpaceId,
            	ROW_NUMBER() OVER (PARTITION BY d.EnvironmentId, d.ProjectId, d.TenantId ORDER BY Created DESC) AS [Rank]
           FROM [Deployment] d
           INNER JOIN [ServerTask] t
           ON t.Id = d.TaskId
           WHERE t.State = 'Success'
            	AND d.Id NOT IN
           (
            	SELECT Id
            	FROM
            	(
            		SELECT
            			d.Id AS Id,
            			ROW_NUMBER() OVER (PARTITION BY d.EnvironmentId, d.ProjectId, d.TenantId ORDER BY Created DESC) AS [Rank]
            		FROM [Deployment] d
            		INNER JOIN [ServerTask] t
            		ON t.Id = d .TaskId
            		WHERE NOT ((t.State = 'Canceled' OR t.State = 'Cancelling') AND t.StartTime IS NULL)
            	) LatestDeployment
            	WHERE [Rank] = 1
           )
        ) d
        INNER JOIN [ServerTask] t
        ON t.Id = d.TaskId
        INNER JOIN [Release] r
        ON r.Id = d.ReleaseId
        WHERE ([Rank] = 1 AND CurrentOrPrevious = 'P') OR ([Rank] = 1 AND CurrentOrPrevious = 'C')
        """;

    const string DropHasPendingInterruptionsColumnCommand =
        """
        PRINT(N'ServerTask - Drop IX_ServerTask_Common index')

        DROP INDEX [IX_ServerTask_Common] ON [dbo].[ServerTask]
        """;

    /// <summary>
    /// Runs last, after the views and indexes above have been rewritten without reference to
    /// HasPendingInterruptions.
    /// </summary>
    const string DropServerTaskHasPendingInterruptionsColumnCommand =
        """
        PRINT(N'ServerTask - Drop HasPendingInterruptions column')

        ALTER TABLE [dbo].[ServerTask] DROP COLUMN [HasPendingInterruptions]
        """;

    /// <summary>
    /// Left empty, so this step makes no change to an export set.
    /// </summary>
    public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
    {
    }

    public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
    {
        // The views go first so that they no longer read the column, then the indexes, then the
        // column itself. Moving the column drop earlier would run it while the views and indexes
        // still have their old definitions.
        commandExecutor.ExecuteNonQuery(AlterDashboardViewCommand);
        commandExecutor.ExecuteNonQuery(AlterMultiTenancyDashboardViewCommand);
        // The order among the three index batches does not matter here; each one touches only its
        // own index.
        commandExecutor.ExecuteNonQuery(DropAndCreateServerTaskCommonIndexCommand);
        commandExecutor.ExecuteNonQuery(DropAndCreateServerTaskTaskQueuePopTaskIndexCommand);
        commandExecutor.ExecuteNonQuery(DropAndCreateServerTaskSpaceIdNameIndexCommand);
        commandExecutor.ExecuteNonQuery(DropServerTaskHasPendingInterruptionsColumnCommand);
    }
}
