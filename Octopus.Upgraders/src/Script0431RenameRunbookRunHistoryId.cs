/*
 * Renames RunbookRunHistory's RunbookRunId column to Id, then redefines the
 * UpdateRunbookRunHistory procedure to match and upsert on that column. Export sets are unchanged.
 * The procedure merges finished runbook runs, joined with their snapshot, task, project,
 * environment, runbook and optional tenant, into the history table. In full mode it then copies
 * current names back into existing history rows.
 */
using System.Linq;
using System.Text.Json.Nodes;
using DbUp.Engine;
using DbUp.Engine.Output;
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;

namespace Octopus.Upgraders.UpgradeScripts;

public class Script0431RenameRunbookRunHistoryId : UpgradeScript
{
    public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
    {
    }
    
    /// <summary>
    /// The rename runs first because the new procedure body refers to RunbookRunHistory.Id.
    /// </summary>
    public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
    {
        // With the 'COLUMN' type, sp_rename renames the column in place and keeps its data.
        commandExecutor.ExecuteNonQuery("EXEC sp_rename 'dbo.RunbookRunHistory.RunbookRunId', 'Id', 'COLUMN'");
        // By default (@quick = 1), only runs created, or whose task completed, at or after the
        // newest Created already in history are merged. For example, if that newest value is
        // 10:00, a run created at 09:00 that completed at 10:05 is included, while one that
        // completed at 09:30 is skipped. When history is empty, MAX gives NULL and every run is
        // taken. @quick = 0 always takes every run and then refreshes names changed in the source
        // tables. Queued, cancelling and executing tasks are excluded, and a missing tenant leaves
        // the tenant fields NULL.
        commandExecutor.ExecuteNonQuery(@"    ALTER procedure [dbo].[UpdateRunbookRunHistory] (
    @quick bit = 1
)
as 
begin
    declare @lastCreated datetimeoffset
    
    select @lastCreated = MAX(Created) from RunbookRunHistory
    
    if (@quick = 0)
    begin
        set @lastCreated = NULL
    end

    merge RunbookRunHistory as target
    using (select 
        rr.Id as Id,
        rr.Name as RunbookRunName, 
        rr.IsPublished,
        rr.SpaceId as SpaceId,
        p.Id as ProjectId, 
        p.Name as ProjectName, 
        p.Slug as ProjectSlug,
        rb.Id as RunbookId,
        rb.Name as RunbookName,
        tenant.Id as TenantId,
        tenant.Name as TenantName,
        env.Id as EnvironmentId, 
        env.Name as EnvironmentName, 
        rs.Id as RunbookSnapshotId, 
        rs.Name as RunbookSnapshotName,
        t.Id as TaskId, 
        t.State as TaskState,
        rr.Created as Created,
        t.QueueTime as QueueTime,
        t.StartTime as StartTime,
        t.CompletedTime as CompletedTime,
        (case t.CompletedTime 
            when null then null 
            else (DATEDIFF(SECOND, QueueTime, CompletedTime)) 
        end) as DurationSeconds,
        rr.DeployedBy as DeployedBy
        from RunbookRun rr
        inner join RunbookSnapshot rs on (rs.Id = rr.RunbookSnapshotId)
        inner join ServerTask t on (t.Id = rr.TaskId)
        inner join Project p on (p.Id = rr.ProjectId)
        inner join DeploymentEnvironment env on (env.Id = rr.EnvironmentId)
        inner join Runbook rb on (rb.Id = rs.RunbookId)
        left join tenant on (rr.tenantId = tenant.Id)
        where t.State not in ('Queued', 'Cancelling', 'Canceling', 'Executing')
            and (@lastCreated is null or 
                -- Call the last task ever created 'T'. 
                -- Tasks that finished after T (including T or any other task that started after) should be included.
                -- Tasks that finished before T should have already been caught the last time we updated the history, 
                -- because they must have completed before T-1.
                (rr.Created >= @lastCreated or 
                 t.CompletedTime >= @lastCreated)
            )
        ) as source(Id, RunbookRunName, IsPublished, SpaceId, ProjectId, ProjectName, ProjectSlug, RunbookId, RunbookName, TenantId, TenantName, EnvironmentId, EnvironmentName, RunbookSnapshotId, RunbookSnapshotName, TaskId, TaskState, Created, QueueTime, StartTime, CompletedTime, DurationSeconds, DeployedBy)
    on (target.Id = source.Id)
    when matched then UPDATE SET 
            ProjectId = source.ProjectId,
            ProjectName = source.ProjectName,
            ProjectSlug = source.ProjectSlug,
            RunbookId = source.RunbookId,
            RunbookName = source.RunbookName,
            IsPublished = source.IsPublished,
            TenantId = source.TenantId,
            TenantName = source.TenantName,
            EnvironmentId = source.EnvironmentId,
            EnvironmentName = source.EnvironmentName,
            RunbookSnapshotName = source.RunbookSnapshotName,
            TaskState = source.TaskState,
            Created = source.Created,
            QueueTime = source.QueueTime,
            StartTime = source.StartTime,
            CompletedTime = source.CompletedTime,
            DurationSeconds = source.DurationSeconds,
            DeployedBy = source.DeployedBy
    when not matched then 
        INSERT (Id, RunbookRunName, IsPublished, SpaceId, ProjectId, ProjectName, ProjectSlug, RunbookId, RunbookName, TenantId, TenantName, EnvironmentId, EnvironmentName, RunbookSnapshotId, RunbookSnapshotName, TaskId, TaskState, Created, QueueTime, StartTime, CompletedTime, DurationSeconds, DeployedBy) 
        VALUES (source.Id, source.RunbookRunName, source.IsPublished, source.SpaceId, source.ProjectId, source.ProjectName, source.ProjectSlug,  source.RunbookId, source.RunbookName, source.TenantId, source.TenantName, source.EnvironmentId, source.EnvironmentName, source.RunbookSnapshotId, source.RunbookSnapshotName, source.TaskId, source.TaskState, source.Created, source.QueueTime, source.StartTime, source.CompletedTime, source.DurationSeconds, source.DeployedBy)
    ;

    if (@quick = 0)
    begin
        -- Fix up projects, tenants, environments, runbooks and snapshots that may have been renamed
        update RunbookRunHistory set 
            RunbookRunHistory.EnvironmentName = env.Name 
            from RunbookRunHistory 
            inner join DeploymentEnvironment env on env.Id = RunbookRunHistory.EnvironmentId
        update RunbookRunHistory set 
            RunbookRunHistory.ProjectName = proj.Name, 
            RunbookRunHistory.ProjectSlug = proj.Slug 
            from RunbookRunHistory 
            inner join Project proj on proj.Id = RunbookRunHistory.ProjectId
        update RunbookRunHistory set 
            RunbookRunHistory.RunbookSnapshotName = rel.Name
            from RunbookRunHistory 
            inner join RunbookSnapshot rel on rel.Id = RunbookRunHistory.RunbookSnapshotId
        update RunbookRunHistory set 
            RunbookRunHistory.TenantName = rel.Name
            from RunbookRunHistory 
            inner join Tenant rel on rel.Id = RunbookRunHistory.TenantId
        update RunbookRunHistory set 
            RunbookRunHistory.RunbookName = rel.Name
            from RunbookRunHistory 
            inner join Runbook rel on rel.Id = RunbookRunHistory.RunbookId
    end
end");
    }
}
