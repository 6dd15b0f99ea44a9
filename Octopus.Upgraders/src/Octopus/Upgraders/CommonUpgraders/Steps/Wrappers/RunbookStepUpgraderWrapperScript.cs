/*
 * Points the step wrapper at the RunbookProcess table, passing each runbook document's Steps
 * entries to the step upgrader.
 */
using Newtonsoft.Json.Linq;

namespace Octopus.Upgraders.CommonUpgraders.Steps.Wrappers
{
    internal class RunbookStepUpgraderWrapperScript : StepUpgraderWrapperScript
    {
        public RunbookStepUpgraderWrapperScript(IStepJsonUpgrader stepJsonUpgrader)
            : base(stepJsonUpgrader)
        {
        }

        protected override string TableName => "RunbookProcess";
    }
}
