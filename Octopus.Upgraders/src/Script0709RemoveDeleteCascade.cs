/*
 * Recreates the foreign key from DeploymentFreezeOverride.DeploymentId to Deployment.Id with no
 * delete action.
 */
using DbUp.Engine.Output;
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;

namespace Octopus.Upgraders.UpgradeScripts
{
    // ReSharper disable once InconsistentNaming
    public class Script0709RemoveDeleteCascade : UpgradeScript
    {
        public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
        {
        }

        public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
        {
            // The drop must come first because the new constraint reuses the same name. The drop
            // fails if the constraint does not exist.
            commandExecutor.ExecuteNonQuery(@"
ALTER TABLE [dbo].[DeploymentFreezeOverride] DROP CONSTRAINT [FK_DeploymentFreezeOverride_DeploymentId]
");
            // With no ON DELETE clause SQL Server uses NO ACTION, so deleting a Deployment that an
            // override still references fails. WITH CHECK validates existing rows when the key is
            // added.
            commandExecutor.ExecuteNonQuery(@"
ALTER TABLE [dbo].[DeploymentFreezeOverride]  WITH CHECK ADD  CONSTRAINT [FK_DeploymentFreezeOverride_DeploymentId] FOREIGN KEY([DeploymentId])
REFERENCES [dbo].[Deployment] ([Id])
ALTER TABLE [dbo].[DeploymentFreezeOverride] CHECK CONSTRAINT [FK_DeploymentFreezeOverride_DeploymentId]
");
        }
    }
}
