using DbUp.Engine.Output;
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;

namespace Octopus.Upgraders.UpgradeScripts
{
    /// <summary>
    /// Left as a no-op so the script stays in the sequence of recorded upgrades.
    /// </summary>
    public class Script0279AddLifecycleToReleases : UpgradeScript
    {
        public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
        {
            // This upgrade is not no longer needed because all migrations now happen before the repository is upgraded
        }

        public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
        {
            // This upgrade is not no longer needed because all migrations now happen before the repository is upgraded
        }
    }
}
