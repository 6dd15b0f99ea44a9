/*
 * Creates three nonclustered indexes, on Interruption, Release and User, in the SQL step. Export
 * sets are not changed.
 */
using DbUp.Engine.Output;
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;

namespace Octopus.Upgraders.UpgradeScripts;

public class Script0394AddSomeIndexes : UpgradeScript
{
    public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
    {
    }

    public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
    {
        // INCLUDE stores BlockConcurrentTasks in the index leaf, so a lookup by TaskId can read
        // that flag without touching the table itself.
        commandExecutor.ExecuteNonQuery(@"
                CREATE NONCLUSTERED INDEX IX_Interruption_TaskId
                ON [dbo].[Interruption] ([TaskId])
                INCLUDE ([BlockConcurrentTasks])
            ");

        // SpaceId is the first key, so queries that filter on SpaceId alone can also use this
        // index.
        commandExecutor.ExecuteNonQuery(@"
               CREATE NONCLUSTERED INDEX IX_Release_SpaceId_ChannelId
               ON [dbo].[Release] ([SpaceId], [ChannelId])
            ");

        // IsActive is the key; EmailAddress and Username are carried in the leaf, so active-user
        // lookups need no table access.
        commandExecutor.ExecuteNonQuery(@"
                CREATE NONCLUSTERED INDEX IX_User_IsActive 
                ON [dbo].[User] ([IsActive]) 
                INCLUDE ([EmailAddress], [Username])
            ");
    }
}
