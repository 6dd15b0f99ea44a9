/*
 * Schema-only upgrade step that adds one bit column to Project, while the export-set hook does
 * nothing.
 */
using DbUp.Engine;
using DbUp.Engine.Output;
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;

namespace Octopus.Upgraders.UpgradeScripts
{
    public class Script0554AddCombineHealthAndSyncStatusInDashboardLiveStatusProjectSetting : UpgradeScript
    {
        public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
        {
        }
        
        public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
        {
            // The named DEFAULT 0 constraint lets a NOT NULL column be added to a table that
            // already has rows, and each existing project gets 0 (false).
            commandExecutor.ExecuteNonQuery("ALTER TABLE [dbo].[Project] ADD [CombineHealthAndSyncStatusInDashboardLiveStatus] bit NOT NULL CONSTRAINT DF_Project_CombineHealthAndSyncStatusInDashboardLiveStatus DEFAULT 0;");
        }
    }
}
