/*
 * Deletes the IsInsightsEnabled and IsInsightsEapEnabled flags from the 'features' configuration
 * document. Export sets are left unchanged.
 */
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;

namespace Octopus.Upgraders.UpgradeScripts
{

    class Script0376RemoveInsightsFeaturesConfiguration : UpgradeScript
    {
        public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
        {

        }

        public override void UpgradeSql(IDbCommandExecutor commandExecutor, DbUp.Engine.Output.IUpgradeLog log)
        {
            // In lax mode, JSON_MODIFY with NULL removes the key instead of storing a null. If no
            // 'features' row exists, neither update changes anything.
            commandExecutor.ExecuteNonQuery(@"
                UPDATE Configuration
                SET Json = JSON_MODIFY(Json, '$.IsInsightsEnabled', NULL)
                WHERE Id = 'features'

                UPDATE Configuration
                SET Json = JSON_MODIFY(Json, '$.IsInsightsEapEnabled', NULL)
                WHERE Id = 'features'
                ");
        }
    }
}
