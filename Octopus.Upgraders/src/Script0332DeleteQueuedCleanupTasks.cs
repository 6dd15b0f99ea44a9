/*
 * Deletes ServerTask rows for the CleanFileCache and CleanInactiveGitRepositories tasks that are
 * still Queued, Executing or Cancelling. Completed runs of those tasks are kept. The export set is
 * left unchanged.
 */
using DbUp.Engine;
using DbUp.Engine.Output;
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;
using Octopus.Versioning;

namespace Octopus.Upgraders.UpgradeScripts
{
    public class Script0332DeleteQueuedCleanupTasks : UpgradeScript
    {
        public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
        {
        }

        public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
        {
            commandExecutor.ExecuteNonQuery(@"DELETE FROM [dbo].[ServerTask] WHERE [Name] IN ('CleanFileCache', 'CleanInactiveGitRepositories') AND [State] IN ('Queued', 'Executing', 'Cancelling')");
        }
    }
}
