/*
 * Points the process action wrapper at the RunbookProcess table, upgrading matching actions inside
 * each runbook process document's Steps.
 */
using Newtonsoft.Json.Linq;

namespace Octopus.Upgraders.CommonUpgraders.Actions.Wrappers
{
    internal class RunbookProcessActionUpgraderWrapperScript : ProcessActionUpgraderWrapperScript
    {
        public RunbookProcessActionUpgraderWrapperScript(IActionJsonUpgrader actionJsonUpgrader)
            : base(actionJsonUpgrader)
        {
        }

        protected override string TableName => "RunbookProcess";
    }
}
