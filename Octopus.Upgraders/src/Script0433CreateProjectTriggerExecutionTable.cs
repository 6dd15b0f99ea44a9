/*
 * Creates the ProjectTriggerExecution table, then in a second batch adds a secondary index that
 * depends on it; export sets are unchanged.
 */
using DbUp.Engine;
using DbUp.Engine.Output;
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;

namespace Octopus.Upgraders.UpgradeScripts;

public class Script0433CreateProjectTriggerExecutionTable : UpgradeScript
{
    public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
    {
    }
    
    public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
    {
         // ON DELETE CASCADE removes a trigger's execution rows when the trigger is deleted.
         // DataVersion is a timestamp column that SQL Server updates on every write. The index on
         // ProjectTriggerId with ExecutedAt descending serves lookups of one trigger's executions,
         // newest first.
         commandExecutor.ExecuteNonQuery(@"
CREATE TABLE [dbo].[ProjectTriggerExecution] (
    [Id]                [nvarchar](50) NOT NULL CONSTRAINT [PK_ProjectTriggerExecution_Id] PRIMARY KEY CLUSTERED,
    [SpaceId]           [nvarchar](50) NOT NULL,
    [ProjectId]         [nvarchar](50) NOT NULL,
    [ProjectTriggerId]  [nvarchar](50) NOT NULL,
    [ExecutedAt]        [datetimeoffset](7) NOT NULL,
    [RanToCompletion]   [bit] NOT NULL,
    [ActionInvoked]     [bit] NOT NULL,
    [Reason]            [nvarchar](max) NOT NULL,
    [JSON]              [nvarchar](max) NOT NULL,
    [LastModified]      [datetimeoffset](7) NOT NULL,
    [DataVersion]       [timestamp] NOT NULL
    CONSTRAINT [FK_ProjectTriggerExecution_ProjectTriggerId] FOREIGN KEY ([ProjectTriggerId]) REFERENCES [dbo].[ProjectTrigger] ([Id]) ON DELETE CASCADE,
)");

        // Create secondary index
        commandExecutor.ExecuteNonQuery(@"
CREATE NONCLUSTERED INDEX [IX_ProjectTriggerExecution_ProjectTriggerId_ExecutedAt] ON [dbo].[ProjectTriggerExecution] (
    [ProjectTriggerId] ASC,
    [ExecutedAt] DESC
)");
    }
}
