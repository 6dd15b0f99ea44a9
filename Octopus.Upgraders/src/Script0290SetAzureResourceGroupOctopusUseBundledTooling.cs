using DbUp.Engine.Output;
using Newtonsoft.Json.Linq;
using Octopus.Core.Extensions;
using Octopus.Core.Initialization;
using Octopus.Upgraders.CommonUpgraders.Actions;
using Octopus.Upgraders.ExportSet;

namespace Octopus.Upgraders.UpgradeScripts
{
    /// <summary>
    /// This action upgrades the UseBundledTooling variable based on whether a container has been specified.
    /// </summary>
    class Script0290SetAzureResourceGroupOctopusUseBundledTooling : ISpecificActionJsonUpgrader
    {
        /// <summary>
        /// Fills OctopusUseBundledTooling for Azure Resource Group steps only when it is blank.
        /// Steps that already have a value are left unchanged.
        /// </summary>
        const string OctopusUseBundledTooling = "OctopusUseBundledTooling";
        const string Container = "Container";
        const string Image = "Image";
        const string StepType = "Octopus.AzureResourceGroup";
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
            // If Properties is missing, this line throws, because only the final value lookup is
            // null-safe.
            if (string.IsNullOrWhiteSpace(action[PropertiesProperty][OctopusUseBundledTooling]?.ToString()))
            {
                // Used an embedded container, so tooling should be in this container
                var hasDockerImage = !string.IsNullOrWhiteSpace(action[Container]?[Image]?.ToString());

                // Used an embedded container, so tooling should be in this container
                action[PropertiesProperty][OctopusUseBundledTooling] = (!hasDockerImage).ToString();
            }
        }
    }
}
