/*
 * Reshapes the ArgoCDApplicationSourceGitState table so each row is keyed by its own Id rather
 * than by application and source index. It also adds SpaceId, LastModified and DataVersion, drops
 * DeploymentId and renames three status columns. All existing rows are deleted first, because the
 * new Id, SpaceId and LastModified columns are NOT NULL with no default and could not be added to
 * a table that still has rows.
 */
using DbUp.Engine.Output;
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;

namespace Octopus.Upgraders.UpgradeScripts
{
    public class Script0712UpdateArgoCDApplicationSourceExpectedGitStateToAnAggregate: UpgradeScript
    {
        public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
        {

        }

        public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
        {
            commandExecutor.ExecuteNonQuery("DELETE FROM [dbo].[ArgoCDApplicationSourceGitState]");

            // The old key on application Id and source index must be dropped before the new Id key
            // is added, since a table holds only one primary key.
            commandExecutor.ExecuteNonQuery("ALTER TABLE [dbo].[ArgoCDApplicationSourceGitState] DROP CONSTRAINT [PK_ArgoCDApplicationSourceGitState_ArgoCDApplicationId_ArgoCDApplicationSourceIndex]");

            commandExecutor.ExecuteNonQuery("ALTER TABLE [dbo].[ArgoCDApplicationSourceGitState] ADD [Id] [nvarchar](50) NOT NULL CONSTRAINT [PK_ArgoCDApplicationSourceGitState_Id] PRIMARY KEY CLUSTERED");
            
            commandExecutor.ExecuteNonQuery("ALTER TABLE [dbo].[ArgoCDApplicationSourceGitState] ADD [SpaceId] [nvarchar](50) NOT NULL" +
            "            ");

            commandExecutor.ExecuteNonQuery("ALTER TABLE [dbo].[ArgoCDApplicationSourceGitState] ADD [LastModified] [datetimeoffset](7) NOT NULL");

            commandExecutor.ExecuteNonQuery("ALTER TABLE [dbo].[ArgoCDApplicationSourceGitState] ADD [DataVersion] [timestamp] NOT NULL");

            commandExecutor.ExecuteNonQuery("ALTER TABLE [dbo].[ArgoCDApplicationSourceGitState] DROP COLUMN [DeploymentId]");

            // These renames drop the GitSyncStatus_ prefix; queries that still use the old column
            // names fail after this runs.
            commandExecutor.ExecuteNonQuery("EXEC sp_rename N'[dbo].[ArgoCDApplicationSourceGitState].[GitSyncStatus_StatusCode]', N'GitSyncStatusCode', N'COLUMN';");

            commandExecutor.ExecuteNonQuery("EXEC sp_rename N'[dbo].[ArgoCDApplicationSourceGitState].[GitSyncStatus_OctopusCommitSha]', N'OctopusCommitSha', N'COLUMN';");

            commandExecutor.ExecuteNonQuery("EXEC sp_rename N'[dbo].[ArgoCDApplicationSourceGitState].[GitSyncStatus_ArgoCDSyncRevision]', N'ArgoCDSyncRevision', N'COLUMN';");

        }
    }
}
