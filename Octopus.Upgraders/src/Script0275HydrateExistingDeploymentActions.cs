/*
 * An upgrade step whose two overrides have empty bodies, so running it leaves export files and
 * database rows as they were.
 */
using DbUp.Engine.Output;
using Newtonsoft.Json;
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;

namespace Octopus.Upgraders.UpgradeScripts
{
    /// <summary>
    /// Both paths do nothing.
    /// </summary>
    public class Script0275HydrateExistingDeploymentActions : UpgradeScript
    {
        /// <summary>
        /// Export files pass through unread and unsaved.
        /// </summary>
        public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
        {
        }

        /// <summary>
        /// No command is sent through commandExecutor.
        /// </summary>
        public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
        {
        }
    }
}
