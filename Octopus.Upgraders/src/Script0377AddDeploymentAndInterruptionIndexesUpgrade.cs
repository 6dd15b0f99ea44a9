/*
 * Rebuilds the Deployment lookup index so SpaceId is its first key, and adds SpaceId-led indexes
 * on ServerTask and Interruption, all in one SQL batch. The export set is left unchanged.
 */
using DbUp.Engine.Output;
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;

namespace Octopus.Upgraders.UpgradeScripts;

public class Script0377AddDeploymentAndInterruptionIndexesUpgrade : UpgradeScript
{
    public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
    {
    }

    public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
    {
        // Only IX_Deployment_Index is dropped first. The four new index names have no existence
        // check, so the batch fails if any of them already exists. The INCLUDE columns let
        // matching queries read their values straight from the index.
        commandExecutor.ExecuteNonQuery(@"
                    DROP INDEX IF EXISTS IX_Deployment_Index ON dbo.Deployment

                    -- Add SpaceId to the start of the index
                    CREATE NONCLUSTERED INDEX IX_Deployment_Index ON dbo.Deployment
                    (
	                    SpaceId ASC,
	                    ReleaseId ASC,
	                    TaskId ASC,
	                    EnvironmentId ASC
                    )
                    INCLUDE (Id, ProjectId, Name, Created)

                    CREATE NONCLUSTERED INDEX IX_ServerTask_SpaceIdName
                    ON dbo.ServerTask (SpaceId, Name)
                    INCLUDE (State,HasPendingInterruptions)

                    CREATE NONCLUSTERED INDEX IX_Interruption_SpaceIdTaskId
                    ON dbo.Interruption (SpaceId,TaskId)

                    CREATE NONCLUSTERED INDEX IX_Interruption_SpaceIdProjectId
                    ON dbo.Interruption (SpaceId,ProjectId)

                    CREATE NONCLUSTERED INDEX IX_Interruption_SpaceIdEnvironmentId
                    ON dbo.Interruption (SpaceId,EnvironmentId)
                ");
    }
}
