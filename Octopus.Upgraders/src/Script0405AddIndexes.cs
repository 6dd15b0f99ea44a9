/*
 * Adds nine nonclustered indexes across ServerTask, Event, Deployment, RunbookRunRelatedMachine,
 * Channel, Release, Tenant and DeploymentProcess. Each CREATE INDEX runs as its own command with
 * no existence check, so each index name must be free on its table or that command fails.
 */
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;
using DbUp.Engine.Output;

namespace Octopus.Upgraders.UpgradeScripts
{
    public class Script0405AddIndexes : UpgradeScript
    {
        public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
        {
        }

        public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
        {
            // Column order matters: this index can seek on Name alone or on Name with SpaceId, but
            // not on State by itself.
            commandExecutor.ExecuteNonQuery(@"
                CREATE NONCLUSTERED INDEX IX_ServerTask_Name_SpaceId_State
                ON dbo.ServerTask (Name, SpaceId, State)
            ");

            commandExecutor.ExecuteNonQuery(@"
                CREATE NONCLUSTERED INDEX IX_ServerTask_ParentServerTaskId_State
                ON dbo.ServerTask (ParentServerTaskId, State)
            ");

            // INCLUDE stores ProjectId in the index leaf rows, so a query that filters on
            // Category, SpaceId and DataVersion and reads ProjectId needs no lookup into the
            // table.
            commandExecutor.ExecuteNonQuery(@"
                CREATE NONCLUSTERED INDEX IX_Event_Category_SpaceId_DataVersion
                ON dbo.Event (Category, SpaceId, DataVersion)
                INCLUDE (ProjectId)
            ");

            commandExecutor.ExecuteNonQuery(@"
                CREATE NONCLUSTERED INDEX IX_Deployment_ReleaseId
                ON dbo.Deployment (ReleaseId)
            ");

            commandExecutor.ExecuteNonQuery(@"
                CREATE NONCLUSTERED INDEX IX_RunbookRunRelatedMachine_RunbookRunId
                ON dbo.RunbookRunRelatedMachine (RunbookRunId)
            ");

            commandExecutor.ExecuteNonQuery(@"
                CREATE NONCLUSTERED INDEX IX_Channel_SpaceId_DataVersion
                ON dbo.Channel (SpaceId, DataVersion)
            ");

            commandExecutor.ExecuteNonQuery(@"
                CREATE NONCLUSTERED INDEX IX_Release_SpaceId_DataVersion
                ON dbo.Release (SpaceId, DataVersion)
            ");

            commandExecutor.ExecuteNonQuery(@"
                CREATE NONCLUSTERED INDEX IX_Tenant_SpaceId_DataVersion
                ON dbo.Tenant (SpaceId, DataVersion)
            ");

            // IsFrozen leads the key, so a seek needs an IsFrozen value, and SpaceId and OwnerId
            // then narrow the match within it.
            commandExecutor.ExecuteNonQuery(@"
                CREATE NONCLUSTERED INDEX IX_DeploymentProcess_IsFrozen_SpaceId_OwnerId
                ON dbo.DeploymentProcess (IsFrozen, SpaceId, OwnerId)
            ");
        }
    }
}
