/*
 * Applies an action upgrader to every action nested under Steps, then Actions, in a process
 * document. Rows are first narrowed by a text filter, which is either a specific upgrader's action
 * type or a general upgrader's term.
 */
using System.Linq;
using Newtonsoft.Json.Linq;

namespace Octopus.Upgraders.CommonUpgraders.Actions.Wrappers
{
    internal abstract class ProcessActionUpgraderWrapperScript : SimpleJsonColumnUpgraderScript
    {
        private readonly IActionJsonUpgrader actionJsonUpgrader;

        protected ProcessActionUpgraderWrapperScript(IActionJsonUpgrader actionJsonUpgrader)
        {
            this.actionJsonUpgrader = actionJsonUpgrader;
        }

        /// <summary>
        /// Joins the upgrader's class name and the table, so FooUpgrader on DeploymentProcess gives
        /// "FooUpgrader - DeploymentProcess".
        /// </summary>
        public override string Name => actionJsonUpgrader.GetType().Name + " - " + TableName;

        protected override string FilterTerm => actionJsonUpgrader.Match(
            specificAction => specificAction.ActionType,
            generalAction => generalAction.FilterTerm);

        protected override void UpgradeDocument(JObject json, string documentId)
        {
            var steps = json["Steps"].Value<JArray>().Cast<JObject>().ToList();
            foreach (var step in steps)
            {
                var actions = step["Actions"].Value<JArray>().Cast<JObject>().ToList();
                foreach (var action in actions)
                {
                    // The text filter only shows that the type appears somewhere in the JSON, so
                    // each action's own ActionType is compared here; general upgraders take every
                    // action.
                    if (actionJsonUpgrader.Match(s => s.ActionType == action["ActionType"].Value<string>(), _ => true))
                    {
                        actionJsonUpgrader.UpgradeAction(action);
                    }
                }
            }
        }
    }
}
