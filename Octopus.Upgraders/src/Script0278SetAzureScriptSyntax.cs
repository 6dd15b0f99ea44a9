/*
 * Gives inline Azure PowerShell script steps an explicit script syntax of PowerShell when none is
 * set, in deployment processes, runbook processes, action templates and action template versions.
 */
using Newtonsoft.Json.Linq;
using Octopus.Upgraders.CommonUpgraders.Actions;


namespace Octopus.Upgraders.UpgradeScripts
{
    class Script0278SetAzureScriptSyntax : ISpecificActionJsonUpgrader, IActionJsonUpgrader
    {
        const string ScriptSyntaxVariable = "Octopus.Action.Script.Syntax";
        const string ScriptSourceVariable = "Octopus.Action.Script.ScriptSource";

        const string AzureScriptStepType = "Octopus.AzurePowerShell";
        const string DefaultSyntax = "PowerShell";
        const string ScriptSourceInline = "Inline";
        const string PropertiesProperty = "Properties";

        public AffectsActionsIn Affects => AffectsActionsIn.DeploymentProcess | AffectsActionsIn.RunbookProcess
                                                                              | AffectsActionsIn.ActionTemplate
                                                                              | AffectsActionsIn.ActionTemplateVersion;

        public string ActionType => AzureScriptStepType;
        
        public void UpgradeAction(JObject action)
        {
            // Only inline scripts are touched; steps with any other script source keep their
            // properties as they are.
            if (action[PropertiesProperty][ScriptSourceVariable]?.ToString() == ScriptSourceInline)
            {
                // A missing syntax value and an empty one are treated alike, and an existing
                // non-empty syntax is never overwritten, so running this again changes nothing.
                if (string.IsNullOrEmpty(action[PropertiesProperty][ScriptSyntaxVariable]?.ToString()))
                {
                    action[PropertiesProperty][ScriptSyntaxVariable] = DefaultSyntax;
                }
            }
        }
    }
}
