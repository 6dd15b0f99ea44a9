/*
 * Adds two covering indexes in one batch: one on Deployment keyed by ProjectId then SpaceId, and
 * one on DeploymentCompletion keyed by State.
 */
using DbUp.Engine.Output;
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;

namespace Octopus.Upgraders.UpgradeScripts
{
    public class Script0485AddDeploymentIndexes : UpgradeScript
    {
        public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
        {
        }

        public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
        {
            // The INCLUDE columns are stored in the index leaves, so queries that filter on the
            // key columns and read only those columns skip the base table. ProjectId leads the
            // key, so a filter on SpaceId alone cannot seek this index.
            commandExecutor.ExecuteNonQuery(@"CREATE INDEX [IX_Deployment_ProjectIdSpaceId] ON [dbo].[Deployment] (
    [ProjectId],
    [SpaceId]
) INCLUDE (
    [EnvironmentId],
    [TenantId],
    [Name],
    [ReleaseId]
);

CREATE INDEX [IX_DeploymentCompletion_State] ON [dbo].[DeploymentCompletion] (
    [State]
)
INCLUDE (
    [DeploymentId],
    [CompletedTime]
);");
        }
    }
}
