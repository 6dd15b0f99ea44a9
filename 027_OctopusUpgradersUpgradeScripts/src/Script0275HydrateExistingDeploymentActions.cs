using DbUp.Engine.Output;
using Newtonsoft.Json;
using Octopus.Core.Initialization;
using Octopus.Data.Document;
using Octopus.Data.Model.DeploymentProcess;
using Octopus.Upgraders.CommonUpgraders.Processes;
using Octopus.Upgraders.ExportSet;
using Octopus.Upgraders.Serialization;
using Octopus.Upgraders.Serialization.Project;

namespace Octopus.Upgraders.UpgradeScripts
{
    /// <summary>
    /// Both paths do nothing.
    /// </summary>
    public class Script0275HydrateExistingDeploymentActions : UpgradeScript
    {
        public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
        {
        }

        public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
        {
        }
    }
}
