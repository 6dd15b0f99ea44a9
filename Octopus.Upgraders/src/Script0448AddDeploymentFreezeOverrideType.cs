/*
 * Adds a required FreezeOverrideType to DeploymentFreezeOverride and ties each row to a Deployment
 * with a cascading foreign key. The five statements must run in this order.
 */
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;
using DbUp.Engine.Output;

namespace Octopus.Upgraders.UpgradeScripts
{
    public class Script0448AddDeploymentFreezeOverrideType : UpgradeScript
    {
        public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
        {
        }

        public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
        {
            // Orphaned rows are removed first, because WITH CHECK makes the later foreign key
            // check existing rows and fail on any orphan.
            commandExecutor.ExecuteNonQuery("DELETE FROM [dbo].[DeploymentFreezeOverride] WHERE [DeploymentId] NOT IN (SELECT [Id] FROM [dbo].[Deployment])");
            commandExecutor.ExecuteNonQuery("ALTER TABLE [dbo].[DeploymentFreezeOverride] ADD FreezeOverrideType [nvarchar](50) NULL");
            // Every remaining row is set to Manual so the column can then become NOT NULL.
            commandExecutor.ExecuteNonQuery("UPDATE [dbo].[DeploymentFreezeOverride] SET FreezeOverrideType = 'Manual'");
            commandExecutor.ExecuteNonQuery("ALTER TABLE [dbo].[DeploymentFreezeOverride] ALTER COLUMN FreezeOverrideType [nvarchar](50) NOT NULL");
            // Because of ON DELETE CASCADE, deleting a Deployment also deletes its override rows.
            commandExecutor.ExecuteNonQuery("ALTER TABLE [dbo].[DeploymentFreezeOverride] WITH CHECK ADD CONSTRAINT [FK_DeploymentFreezeOverride_DeploymentId] FOREIGN KEY ([DeploymentId]) REFERENCES [dbo].[Deployment](Id) ON DELETE CASCADE");
        }
    }
}
