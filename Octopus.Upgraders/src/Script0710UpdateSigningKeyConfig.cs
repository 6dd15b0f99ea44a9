/*
 * Sets PublicKeyHostingLocation to "Internal" in the signing-key configuration document when it
 * has no such value.
 */
using DbUp.Engine.Output;
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;

namespace Octopus.Upgraders.UpgradeScripts
{
    public class Script0710UpdateSigningKeyConfig : UpgradeScript
    {
        public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
        {
        }

        public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
        {
            // Existing values are kept because the WHERE clause only matches when JSON_VALUE
            // returns NULL, so a rerun changes nothing.
            commandExecutor.ExecuteNonQuery(@"UPDATE [Configuration] 
                SET [Json] = JSON_MODIFY([Json], '$.PublicKeyHostingLocation', 'Internal')
                WHERE ID = 'signing-key' 
                AND JSON_VALUE([Json], '$.PublicKeyHostingLocation') IS NULL");
        }
    }
}
