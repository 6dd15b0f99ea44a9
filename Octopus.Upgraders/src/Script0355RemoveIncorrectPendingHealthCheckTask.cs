/*
 * Deletes pending health-check tasks whose description starts with 'Initial Health Check for'. The
 * export-set upgrade does nothing.
 */
using DbUp.Engine.Output;
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;

namespace Octopus.Upgraders.UpgradeScripts;

class Script0355RemoveIncorrectPendingHealthCheckTask : UpgradeScript
{
    public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
    {
    }

    public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
    {
        // All three conditions must match: name 'Health', state 'New', and the description prefix.
        // Tasks that already started or finished are kept.
        commandExecutor.ExecuteNonQuery(@"DELETE FROM ServerTask
                              WHERE Name = 'Health'
                              AND State = 'New'
                              AND Description LIKE 'Initial Health Check for %'");
    }
}
