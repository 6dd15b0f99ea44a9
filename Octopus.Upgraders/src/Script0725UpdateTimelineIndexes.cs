/*
 * Rebuilds the DeploymentHistory timeline index with a shorter key and more included columns.
 */
using DbUp.Engine.Output;
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;

namespace Octopus.Upgraders.UpgradeScripts
{
    /// <summary>
    /// Adds columns to the DeploymentHistory timeline index to make it more covering.
    /// </summary>
    public class Script0725UpdateTimelineIndexes : UpgradeScript
    {
        public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
        {
        }

        public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
        {
            // The old index is dropped first, since creating one under an existing name fails.
            commandExecutor.ExecuteNonQuery(@"DROP INDEX [dbo].[DeploymentHistory].[IX_DeploymentHistory_Timeline]");
            // ReleaseId and TaskId move from the key into INCLUDE, alongside version, task state
            // and completion time. Filters on the four key columns can then read these without
            // lookups.
            commandExecutor.ExecuteNonQuery(@"CREATE NONCLUSTERED INDEX [IX_DeploymentHistory_Timeline] ON [dbo].[DeploymentHistory]
(
    [SpaceId] ASC,
    [ProjectId] ASC,
    [EnvironmentId] ASC,
    [TenantId] ASC
)
INCLUDE (Created, DeploymentName, ReleaseId, ReleaseVersion, TaskId, TaskState, CompletedTime)");
        }
    }
}
