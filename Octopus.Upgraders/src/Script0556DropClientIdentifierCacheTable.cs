/*
 * Drops dbo.ClientIdentifierCache and leaves export sets unchanged.
 */
using DbUp.Engine.Output;
using Octopus.Core.Initialization;
using Octopus.Upgraders.CommonUpgraders;
using Octopus.Upgraders.ExportSet;

namespace Octopus.Upgraders.UpgradeScripts
{
    public class Script0556DropClientIdentifierCacheTable : UpgradeScript
    {
        public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
        {
        }

        public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
        {
            // IF EXISTS makes this a no-op when the table is already absent, so the script
            // succeeds either way.
            commandExecutor.ExecuteNonQuery("DROP TABLE IF EXISTS [dbo].[ClientIdentifierCache]");
        }
    }
}
