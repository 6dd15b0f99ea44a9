/*
 * Removes the IsNavigationVisualUpliftEnabled flag from the JSON of the Configuration row whose Id
 * is 'features'.
 */
using DbUp.Engine.Output;
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;

namespace Octopus.Upgraders.UpgradeScripts;

public class Script0378RemoveNavUpliftFeaturesConfiguration : UpgradeScript
{
    public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
    {
    }

    public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
    {
        // In its default lax mode, JSON_MODIFY removes the property when given NULL rather than
        // storing null. A row that lacks the property is left as it is.
        commandExecutor.ExecuteNonQuery(@"
                UPDATE Configuration
                SET Json = JSON_MODIFY(Json, '$.IsNavigationVisualUpliftEnabled', NULL)
                WHERE Id = 'features'

                UPDATE Configuration
                SET Json = JSON_MODIFY(Json, '$.IsNavigationVisualUpliftEnabled', NULL)
                WHERE Id = 'features'
                ");
    }
}
