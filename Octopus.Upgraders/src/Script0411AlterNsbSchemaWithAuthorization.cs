/*
 * Makes dbo the owner of the NSB schema. The statement fails if the schema does not exist, so it
 * must run after NSB has been created.
 */
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;
using DbUp.Engine.Output;

namespace Octopus.Upgraders.UpgradeScripts
{
    public class Script0411AlterNsbSchemaWithAuthorization : UpgradeScript
    {
        public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
        {
        }

        public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
        {
            commandExecutor.ExecuteNonQuery("ALTER AUTHORIZATION ON SCHEMA::NSB TO dbo");
        }
    }
}
