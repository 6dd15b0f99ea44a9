/*
 * Adds a nullable Activated timestamp to SigningKey and sets it to Created on every existing row.
 */
using DbUp.Engine.Output;
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;

namespace Octopus.Upgraders.UpgradeScripts
{
    public class Script0713AddActivatedPropertyToSigningKey : UpgradeScript
    {
        public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
        {

        }

        public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
        {
            commandExecutor.ExecuteNonQuery("ALTER TABLE [dbo].[SigningKey] ADD [Activated] DATETIMEOFFSET NULL");
            // The backfill runs after the column exists. Since the column is new, every existing
            // row matches IS NULL at this point.
            commandExecutor.ExecuteNonQuery("UPDATE [dbo].[SigningKey] SET [Activated] = [Created] WHERE [Activated] IS NULL");
        }
    }
}
