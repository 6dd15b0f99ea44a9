/*
 * Points the step wrapper at the DeploymentProcess table, so each document's Steps entries are
 * passed to the step upgrader.
 */
using Newtonsoft.Json.Linq;

namespace Octopus.Upgraders.CommonUpgraders.Steps.Wrappers
{
    internal class DeploymentProcessStepUpgraderWrapperScript : StepUpgraderWrapperScript
    {
        public DeploymentProcessStepUpgraderWrapperScript(IStepJsonUpgrader stepJsonUpgrader)
            : base(stepJsonUpgrader)
        {
        }

        protected override string TableName => "DeploymentProcess";
    }
}
