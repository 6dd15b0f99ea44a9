/*
 * Deletes the Configuration row whose Id is 'opentelemetry'. When no such row exists, the DELETE
 * affects nothing and does not fail.
 */
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;
using DbUp.Engine.Output;

namespace Octopus.Upgraders.UpgradeScripts
{
    public class Script0409RemoveOpenTelemetryConfiguration : UpgradeScript
    {
        public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
        {
        }

        public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
        {
            commandExecutor.ExecuteNonQuery("DELETE FROM Configuration WHERE Id = 'opentelemetry'");
        }
    }
}
