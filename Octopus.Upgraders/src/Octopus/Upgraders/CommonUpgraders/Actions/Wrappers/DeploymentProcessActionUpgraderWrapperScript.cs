/*
 * Points the process action wrapper at the DeploymentProcess table, upgrading matching actions
 * inside each document's Steps array.
 */
using Newtonsoft.Json.Linq;

namespace Octopus.Upgraders.CommonUpgraders.Actions.Wrappers
{
    internal class DeploymentProcessActionUpgraderWrapperScript : ProcessActionUpgraderWrapperScript
    {
        public DeploymentProcessActionUpgraderWrapperScript(IActionJsonUpgrader actionJsonUpgrader) 
            : base(actionJsonUpgrader)
        {
        }

        protected override string TableName => "DeploymentProcess";
    }
}
