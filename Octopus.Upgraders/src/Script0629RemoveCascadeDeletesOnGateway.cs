/*
 * Swaps the foreign key from [dbo].[ArgoCDApplication] to its gateway table for one without
 * cascading delete. It then deletes live status rows in three observability tables that point at
 * application ids no longer present. Export sets are left unchanged.
 */
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;
using DbUp.Engine.Output;

namespace Octopus.Upgraders.UpgradeScripts
{
    public class Script0629RemoveCascadeDeletesOnGateway : UpgradeScript
    {
        public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
        {
        }

        public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
        {
            RecreateForeignKeyWithoutCascadeDelete(commandExecutor);
            CleanupOrphanedLiveStatusRecords(commandExecutor);
        }

        private static void RecreateForeignKeyWithoutCascadeDelete(IDbCommandExecutor commandExecutor)
        {
            // The constraint is dropped and re-added under the same name. The ADD gives no ON
            // DELETE clause, so SQL Server's default of no action applies: deleting a gateway that
            // still has applications now fails instead of removing them.
            commandExecutor.ExecuteNonQuery("Alter TABLE [dbo].[ArgoCDApplication]\n    DROP CONSTRAINT [FK_ArgoCDApplication_ArgoCDGatewayId]");

            commandExecutor.ExecuteNonQuery("Alter TABLE [dbo].[ArgoCDApplication]\n    ADD CONSTRAINT [FK_ArgoCDApplication_ArgoCDGatewayId] FOREIGN KEY ([ArgoCDGatewayId]) REFERENCES [dbo].[ArgoCDGateway]([Id])");
        }

        /// <summary>
        /// Only rows whose ResourceSourceType is 'ArgoCDApplication' are considered. Rows of other
        /// source types are kept even when their ids match nothing.
        /// </summary>
        private static void CleanupOrphanedLiveStatusRecords(IDbCommandExecutor commandExecutor)
        {
            // Removes live status records whose Argo CD application no longer exists.
            commandExecutor.ExecuteNonQuery(@"DELETE [Observability].[AppliedKubernetesMonitoredResources]
    WHERE [ResourceSourceType] = 'ArgoCDApplication' and [ResourceSourceId] NOT IN (SELECT Id from [dbo].[ArgoCDApplication])");
            commandExecutor.ExecuteNonQuery(@"DELETE [Observability].[ChildKubernetesMonitoredResources]
    WHERE [ResourceSourceType] = 'ArgoCDApplication' and [ResourceSourceId] NOT IN (SELECT Id from [dbo].[ArgoCDApplication])");
            commandExecutor.ExecuteNonQuery(@"DELETE [Observability].[DesiredResources]
    WHERE [ResourceSourceType] = 'ArgoCDApplication' and [ResourceSourceId] NOT IN (SELECT Id from [dbo].[ArgoCDApplication])");
        }
    }
}
