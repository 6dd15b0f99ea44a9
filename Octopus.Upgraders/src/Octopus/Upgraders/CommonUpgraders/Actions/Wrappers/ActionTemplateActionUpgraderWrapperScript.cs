/*
 * Runs the wrapped action upgrader over rows of the ActionTemplate table, where each row's JSON is
 * itself one action.
 */
using Newtonsoft.Json.Linq;

namespace Octopus.Upgraders.CommonUpgraders.Actions.Wrappers
{
    internal class ActionTemplateActionUpgraderWrapperScript : TemplateActionUpgraderWrapperScript
    {
        public ActionTemplateActionUpgraderWrapperScript(IActionJsonUpgrader actionJsonUpgrader) 
            : base(actionJsonUpgrader)
        {
        }

        protected override string TableName => "ActionTemplate";
    }
}
