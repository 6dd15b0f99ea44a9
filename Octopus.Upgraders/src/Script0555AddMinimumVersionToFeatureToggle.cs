/*
 * Schema-only upgrade step that adds a nullable MinimumVersion text column to
 * FeatureToggleEnvironment. Existing rows get NULL, and the export-set hook is empty.
 */
using DbUp.Engine;
using DbUp.Engine.Output;
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;

namespace Octopus.Upgraders.UpgradeScripts
{
    public class Script0555AddMinimumVersionToFeatureToggle : UpgradeScript
    {
        public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
        {
        }
        
        public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
        {
            commandExecutor.ExecuteNonQuery(
                "ALTER TABLE [dbo].[FeatureToggleEnvironment] ADD [MinimumVersion] NVARCHAR(200) NULL");
        }
    }
}
