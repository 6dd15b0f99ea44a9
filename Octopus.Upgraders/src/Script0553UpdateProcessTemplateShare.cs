/*
 * Schema-only upgrade step with an empty export-set hook. It drops the
 * ProcessTemplateUsageConstraint table if it is present, then removes the Name column from
 * ProcessTemplateShare.
 */
using DbUp.Engine;
using DbUp.Engine.Output;
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;

namespace Octopus.Upgraders.UpgradeScripts
{
    public class Script0553UpdateProcessTemplateShare : UpgradeScript
    {
        public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
        {
        }
        
        public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
        {
            commandExecutor.ExecuteNonQuery("DROP TABLE IF EXISTS [dbo].[ProcessTemplateUsageConstraint]");
            // Unlike the DROP TABLE above, this statement has no IF EXISTS guard, so it fails if
            // the column is already gone.
            commandExecutor.ExecuteNonQuery("ALTER TABLE [dbo].[ProcessTemplateShare] DROP COLUMN [Name]");
        }
    }
}
