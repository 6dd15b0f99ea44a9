/*
 * Creates the DeploymentCompletion table and fills it with one row per deployment completion found
 * in existing data. It then records the row count in KeyAllocation and logs how long the work
 * took. Completions come from matching events where they exist, and otherwise from the final state
 * of the deployment's task. The export-set upgrade does nothing.
 */
using System.Diagnostics;
using DbUp.Engine.Output;
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;

namespace Octopus.Upgraders.UpgradeScripts;

class Script0355AddDeploymentCompletion : UpgradeScript
{
    public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
    {
    }

    public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
    {
        // Times both SQL calls together for the log message at the end.
        var sw = Stopwatch.StartNew();
        // SequenceNumber is an IDENTITY column and carries the clustered index, so rows are stored
        // in insert order. Id is only a nonclustered primary key, and DeploymentId has its own
        // index for lookups.
        commandExecutor.ExecuteNonQuery(@"
CREATE TABLE [dbo].[DeploymentCompletion](
    [Id] [nvarchar](50) NOT NULL,
    [SequenceNumber] [bigint] IDENTITY(1,1) NOT NULL,
    [DeploymentId] [nvarchar](50) NOT NULL,
    [State] [nvarchar](50) NOT NULL,
    [CompletedTime] [datetimeoffset](7) NOT NULL,
    [SpaceId] [nvarchar](50) NOT NULL
CONSTRAINT [PK_DeploymentCompletion_Id] PRIMARY KEY NONCLUSTERED 
(
    [Id] ASC
)
)

CREATE CLUSTERED INDEX [IX_DeploymentCompletion_SequenceNumber] ON [dbo].[DeploymentCompletion]
(
    [SequenceNumber] ASC
)

CREATE NONCLUSTERED INDEX [IX_DeploymentCompletion_DeploymentId] ON [dbo].[DeploymentCompletion]
(
    [DeploymentId] ASC
)
");
        // Succeeded, failed and canceled events map to Success, Failed and Canceled. Deployments
        // with no such event fall back to their task's state and CompletedTime. Ids are numbered
        // by CompletedTime, so the earliest row gets 'DeploymentCompletions-1'. UNION drops exact
        // duplicate rows, but a deployment with two different matching events keeps both. The
        // KeyAllocation count equals the highest number used in those Ids.
        commandExecutor.ExecuteNonQuery(@"
WITH EventBasedCompletions
AS
(
    select 
        d.Id as DeploymentId,
        e.Category,
        e.Occurred,
        d.SpaceId        
    from dbo.[Deployment] as d
    inner join dbo.[ServerTask] as t on t.Id = d.TaskId
    inner join dbo.[EventRelatedDocument] as erd on t.Id = erd.RelatedDocumentId    
    inner join dbo.[Event] as e on erd.EventId = e.Id 
	where e.Category in ('DeploymentSucceeded', 'DeploymentFailed', 'TaskCanceled')
)

INSERT INTO [dbo].[DeploymentCompletion]
([Id]
    ,[DeploymentId]
    ,[State]
    ,[CompletedTime]
    ,[SpaceId])

select 
    'DeploymentCompletions-' + cast((ROW_NUMBER() OVER(ORDER BY [CompletedTime] ASC)) as NVARCHAR(40)) AS Id,
    DeploymentId,
    [State],
    [CompletedTime],
    SpaceId
from
(
    select 
        DeploymentId,
        (case Category     
            when 'DeploymentSucceeded' then 'Success' 
            when 'DeploymentFailed' then 'Failed' 
            when 'TaskCanceled' then 'Canceled' 
        end) as [State],
        Occurred as [CompletedTime],
        SpaceId        
    from EventBasedCompletions

    union
    
	--When there isn't an event, it's due to TimedOut tasks, Modified tasks, and already archived events	
    select 
        d.Id as DeploymentId,
        t.[State],
	--Timeouts do not populate 'CompletedTime' on the task. So we have no way of knowing exactly when the timeout occurred.
    --The closest we have is the QueueTime of the task.
        isnull(t.CompletedTime, t.QueueTime) as [CompletedTime],
        d.SpaceId
    from dbo.[Deployment] as d
    inner join dbo.[ServerTask] as t on t.Id = d.TaskId
	left outer join EventBasedCompletions as ebc on ebc.DeploymentId = d.Id
    where ebc.DeploymentId is null 
	  and t.[State] in ('Success', 'Failed', 'Canceled', 'TimedOut')
) as d
ORDER BY [CompletedTime]


INSERT INTO [dbo].[KeyAllocation] ([CollectionName],[Allocated]) VALUES (
    'DeploymentCompletion', 
    (select count(*) from [dbo].[DeploymentCompletion])
)
");
        sw.Stop();

        var time = sw.Elapsed;
        // The elapsed TimeSpan covers both the table creation and the data population.
        log.LogInformation("Created and populated DeploymentCompletion within {0}", time);
    }
}
