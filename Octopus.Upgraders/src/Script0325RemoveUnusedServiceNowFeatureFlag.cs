/*
 * Drops the IsServiceNowIntegrationEnabled key from the "features" configuration document, but
 * only when that key is present at the top level of its JSON.
 */
using DbUp.Engine.Output;
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;

namespace Octopus.Upgraders.UpgradeScripts
{
    public class Script0325RemoveUnusedServiceNowFeatureFlag : UpgradeScript
    {
        public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
        {
            //nothing to do
        }

        public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
        {
            // OPENJSON lists the top-level keys, so the IF limits the update to documents that
            // have the key. In lax mode, JSON_MODIFY with NULL deletes the property rather than
            // storing a null.
            commandExecutor.ExecuteNonQuery(@"
            IF EXISTS (SELECT * FROM [Configuration] c CROSS APPLY OPENJSON([JSON]) j WHERE j.[key] = 'IsServiceNowIntegrationEnabled' and c.Id = 'features')
            BEGIN
                UPDATE Configuration
                SET [JSON] = JSON_MODIFY([JSON], '$.IsServiceNowIntegrationEnabled', NULL)
                WHERE Id = 'features'
            END");
        }
    }
}
