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
    /// This action upgrades the OctopusUseBundledTooling variable based on whether a container has been specified,
    /// or on the bundled AWS PowerShell modules and CLI settings, if it has not already been set.
    /// </summary>
    class Script0286SetAWSOctopusUseBundledTooling : ISpecificActionJsonUpgrader
    {
        /// <summary>
        /// Sets OctopusUseBundledTooling on AWS script steps only when it is blank. Existing values
        /// are never overwritten.
        /// </summary>
        const string OctopusUseBundledTooling = "OctopusUseBundledTooling";
        const string OctopusUseBundledAwsPowerShellModules = "OctopusUseBundledAwsPowerShellModules";
        const string OctopusUseBundledAwsCLI = "OctopusUseBundledAwsCLI";
        const string Container = "Container";
        const string Image = "Image";
        const string StepType = "Octopus.AwsRunScript";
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
            // A missing Properties object would throw here, because only the value lookup is
            // null-guarded.
            if (string.IsNullOrWhiteSpace(action[PropertiesProperty][OctopusUseBundledTooling]?.ToString()))
            {
                // Used an embedded container, so tooling should be in this container
                var hasDockerImage = !string.IsNullOrWhiteSpace(action[Container]?[Image]?.ToString());

                // The separate settings for the modules and the CLI are combined into one.
                // When both are set to false, the tooling is not bundled, otherwise it is bundled.
                var useBundledAwsPowerShellModules = action[PropertiesProperty][OctopusUseBundledAwsPowerShellModules]?.ToString()
                    ?.Trim()
                    ?.Equals("True", StringComparison.OrdinalIgnoreCase) ?? true;
                
                // A missing or null setting counts as true, so only an explicit non-"True" value
                // turns bundling off.
                var useBundledAwsCLI = action[PropertiesProperty][OctopusUseBundledAwsCLI]?.ToString()?.Trim()
                    ?.Equals("True", StringComparison.OrdinalIgnoreCase) ?? true;

                // A container image always gives "False". Otherwise the result is "False" only
                // when both the modules and the CLI are off. For example, modules "False" with the
                // CLI absent gives "True".
                action[PropertiesProperty][OctopusUseBundledTooling] = hasDockerImage ? "False" : useBundledAwsPowerShellModules == false && useBundledAwsCLI == false ? "False" : "True";
            }
        }
    }
}
