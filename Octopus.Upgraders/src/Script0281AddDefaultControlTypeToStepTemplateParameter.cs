/*
 * Sets the control type to SingleLineText for step template parameters that have display settings
 * but no Octopus.ControlType, in action templates and their versions.
 */
using System.Linq;
using Newtonsoft.Json.Linq;
using Octopus.Upgraders.CommonUpgraders.Actions;

namespace Octopus.Upgraders.UpgradeScripts
{
    class Script0281AddDefaultControlTypeToStepTemplateParameter : IGeneralActionJsonUpgrader
    {
        public AffectsActionsIn Affects => AffectsActionsIn.ActionTemplate | AffectsActionsIn.ActionTemplateVersion;
        public string FilterTerm => "DisplaySettings";
        /// <summary>
        /// Templates without Parameters, and parameters without DisplaySettings, are left alone. An
        /// existing control type is kept, so running this again changes nothing. The parameter list
        /// is copied with ToList before the loop runs.
        /// </summary>
        public void UpgradeAction(JObject actionJsonWithoutControlType)
        {
            if (actionJsonWithoutControlType["Parameters"] != null)
            {
                foreach (JObject parameter in actionJsonWithoutControlType["Parameters"]
                                                                   .Value<JArray>()
                                                                   .Cast<JObject>()
                                                                   .ToList())
                {
                    if (parameter["DisplaySettings"] != null)
                    {
                        if (parameter["DisplaySettings"]["Octopus.ControlType"] == null)
                        {
                            parameter["DisplaySettings"]["Octopus.ControlType"] = "SingleLineText";
                        }
                    }
                }
            }
        }
    }
}
