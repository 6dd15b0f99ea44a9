/*
 * Turns on WorkNotesIsEnabled in the configuration JSON of the ServiceNow integration extension.
 */
using DbUp.Engine.Output;
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;
using Octopus.Versioning;

namespace Octopus.Upgraders.UpgradeScripts
{
    public class Script0333ServiceNowWorkNotesEnabledFlag : UpgradeScript
    {
        public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context) { }

        public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
        {
            // Casting 1 to bit makes JSON_MODIFY write the JSON literal true rather than the
            // number 1. In its default lax mode it adds the property when it is absent. If no row
            // has this Id, nothing is updated.
            commandExecutor.ExecuteNonQuery(
                @"UPDATE [ExtensionConfiguration]
                              SET [JSON] = JSON_MODIFY([JSON], '$.WorkNotesIsEnabled', CAST(1 as bit))
                              WHERE [Id] = 'servicenow-integration'");
        }
    }
}
