/*
 * Sets OctopusUseBundledTooling on Azure PowerShell actions in deployment processes, runbook
 * processes, action templates and their versions, but only when it is blank. The value comes from,
 * in order, the presence of a container image, the OctopusUseBundledAzureModules property, and
 * then the older Octopus.Action.Azure.UseBundledAzurePowerShellModules property, falling back to
 * "True".
 */
using System;
using DbUp.Engine.Output;
using Newtonsoft.Json.Linq;
using Octopus.Core.Extensions;
using Octopus.Core.Initialization;
using Octopus.Upgraders.CommonUpgraders.Actions;
using Octopus.Upgraders.ExportSet;

namespace Octopus.Upgraders.UpgradeScripts
{
    /// <summary>
    /// This action upgrades the UseBundledTooling variable based on whether a container has been specified, or
    /// if UseBundledTooling has already been set.
    /// </summary>
    class Script0289SetAzurePowerShellOctopusUseBundledTooling : ISpecificActionJsonUpgrader
    {
        const string OctopusUseBundledTooling = "OctopusUseBundledTooling";
        const string OctopusUseBundledAzureModules = "OctopusUseBundledAzureModules";
        const string UseBundledAzurePowerShellModules = "Octopus.Action.Azure.UseBundledAzurePowerShellModules";
        const string Container = "Container";
        const string Image = "Image";
        const string StepType = "Octopus.AzurePowerShell";
        const string PropertiesProperty = "Properties";

        public AffectsActionsIn Affects
            => AffectsActionsIn.DeploymentProcess
               | AffectsActionsIn.RunbookProcess
               | AffectsActionsIn.ActionTemplate
               | AffectsActionsIn.ActionTemplateVersion;
        
        public string ActionType
            => StepType;
        
        public void UpgradeAction(JObject action)
        {
            // A missing, empty or whitespace-only value counts as unset; any existing value is
            // kept.
            if (string.IsNullOrWhiteSpace(action[PropertiesProperty][OctopusUseBundledTooling]?.ToString()))
            {
                // Used an embedded container, so tooling should be in this container
                var hasDockerImage = !string.IsNullOrWhiteSpace(action[Container]?[Image]?.ToString());
                
                // This is a nullable bool that is null when the property is absent and true only
                // for "True" in any casing after trimming. Any other text, such as "no", gives
                // false rather than null, so it still takes precedence over the older property.
                var bundledAzureModules = action[PropertiesProperty][OctopusUseBundledAzureModules]?.ToString()?.Trim()
                    ?.Equals("True", StringComparison.OrdinalIgnoreCase);

                var useBundledAzurePowerShellModules = action[PropertiesProperty][UseBundledAzurePowerShellModules]?.ToString()
                    ?.Trim()
                    ?.Equals("True", StringComparison.OrdinalIgnoreCase);
                
                // A bool? prints as "True" or "False". For example, with no image,
                // OctopusUseBundledAzureModules absent and the older property set to " false ",
                // the result is "False".
                action[PropertiesProperty][OctopusUseBundledTooling] = hasDockerImage ? "False" : bundledAzureModules.HasValue ? bundledAzureModules.ToString() : useBundledAzurePowerShellModules.HasValue ? useBundledAzurePowerShellModules.ToString() : "True";
            }
        }
    }
}
