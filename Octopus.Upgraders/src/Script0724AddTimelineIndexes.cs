/*
 * Adds nonclustered indexes with the same key columns to Deployment and DeploymentHistory; export
 * sets are unchanged.
 */
using DbUp.Engine.Output;
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;

namespace Octopus.Upgraders.UpgradeScripts
{
    /// <summary>
    /// Adds indexes on the Deployment and DeploymentHistory tables to support timeline queries.
    /// </summary>
    public class Script0724AddTimelineIndexes : UpgradeScript
    {
        public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
        {
        }

        public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
        {
            // SpaceId leads the key, so seeks need a SpaceId predicate. INCLUDE carries Created
            // and Name, so queries that read only these columns avoid lookups into the table.
            commandExecutor.ExecuteNonQuery(@"CREATE NONCLUSTERED INDEX [IX_Deployment_Timeline] ON [dbo].[Deployment]
(
 [SpaceId] ASC,
	[ProjectId] ASC,
	[EnvironmentId] ASC,
	[TenantId] ASC,
	[ReleaseId] ASC,
	[TaskId] ASC
)
INCLUDE (Created, Name)");

            // DeploymentHistory stores the name as DeploymentName, so that column is included in
            // place of Name.
            commandExecutor.ExecuteNonQuery(@"CREATE NONCLUSTERED INDEX [IX_DeploymentHistory_Timeline] ON [dbo].[DeploymentHistory]
(
 [SpaceId] ASC,
	[ProjectId] ASC,
	[EnvironmentId] ASC,
	[TenantId] ASC,
	[ReleaseId] ASC,
	[TaskId] ASC
)
INCLUDE (Created, DeploymentName)");
        }
    }
}
