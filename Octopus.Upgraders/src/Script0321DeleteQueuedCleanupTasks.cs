/*
 * Changes nothing: both the SQL upgrade and the export-set upgrade have empty bodies, so running
 * this script touches neither the database nor export sets.
 */
using DbUp.Engine.Output;
using Microsoft.Data.SqlClient;
using Newtonsoft.Json.Linq;
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;

namespace Octopus.Upgraders.UpgradeScripts
{
    public class Script0321DeleteQueuedCleanupTasks : UpgradeScript
    {
        public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
        {
            //nothing to do
        }

        public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
        {
            //nothing to do
        }
    }
}
