/*
 * Adds a non-null IsPaused flag to ServerTask and sets it for tasks that have a pending
 * interruption.
 */
using DbUp.Engine;
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;

namespace Octopus.Upgraders.UpgradeScripts;

public class Script0608AddIsPausedToServerTask : UpgradeScript
{
    public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
    {
        
    }

    public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
    {
        commandExecutor.ExecuteNonQuery(@"
ALTER TABLE [dbo].[ServerTask] ADD [IsPaused] bit NOT NULL CONSTRAINT DF_ServerTask_IsPaused DEFAULT 0;");
        
        // The join matches on both task Id and SpaceId. One Pending interruption is enough to mark
        // a task paused, and all other rows keep the default 0.
        commandExecutor.ExecuteNonQuery(@"update st set IsPaused = 1 
from [dbo].[ServerTask] as st
inner join [dbo].[Interruption] as i on st.Id = i.TaskId and st.SpaceId = i.SpaceId and i.[Status] = 'Pending'");
    }
}
