/*
 * Transfers ownership of the Space schema to dbo with one SQL statement. The export set needs no
 * change, so its upgrade method is empty.
 */
using DbUp.Engine.Output;
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;

namespace Octopus.Upgraders.UpgradeScripts
{
    public class Script0582AlterSpaceSchemaWithAuthorization: UpgradeScript
    {
        public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
        {
        }

        public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
        {   
            commandExecutor.ExecuteNonQuery("ALTER AUTHORIZATION ON SCHEMA::Space TO dbo");
        }
    }
}
