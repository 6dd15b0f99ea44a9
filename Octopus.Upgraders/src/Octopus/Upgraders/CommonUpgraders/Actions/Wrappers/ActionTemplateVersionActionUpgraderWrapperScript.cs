/*
 * Points the template action wrapper at the ActionTemplateVersion table, so each of its JSON
 * documents is upgraded as one action.
 */
using Newtonsoft.Json.Linq;

namespace Octopus.Upgraders.CommonUpgraders.Actions.Wrappers
{
    internal class ActionTemplateVersionActionUpgraderWrapperScript : TemplateActionUpgraderWrapperScript
    {
        public ActionTemplateVersionActionUpgraderWrapperScript(IActionJsonUpgrader actionJsonUpgrader)
            : base(actionJsonUpgrader)
        {
        }

        protected override string TableName => "ActionTemplateVersion";
    }
}
