using Newtonsoft.Json.Linq;
using Octopus.Upgraders.CommonUpgraders.Actions;
#nullable enable

namespace Octopus.Upgraders.UpgradeScripts;

/// <summary>
/// Sets the bundled-tooling flag on Service Fabric PowerShell steps that do not yet have one.
/// </summary>
internal class Script0293SetAzureServiceFabricPowerShellOctopusUseBundledTooling : ISpecificActionJsonUpgrader
{
    const string OctopusUseBundledTooling = "OctopusUseBundledTooling";
    const string Container = "Container";
    const string Image = "Image";
    const string StepType = "Octopus.AzureServiceFabricPowerShell";
    const string PropertiesProperty = "Properties";

    public AffectsActionsIn Affects => AffectsActionsIn.DeploymentProcess | AffectsActionsIn.RunbookProcess | AffectsActionsIn.ActionTemplate | AffectsActionsIn.ActionTemplateVersion;
    
    public string ActionType => StepType;

    public void UpgradeAction(JObject action)
    {
        // Must be explicitly casting to object here due to JToken implicit operator for bool on JValue conflicting
        // with default parameter ordering between string parameters.
        var hasOctopusUseBundledToolingProperty = !string.IsNullOrWhiteSpace(action[PropertiesProperty][(object)OctopusUseBundledTooling]?.ToString());

        // An existing non-blank value is kept, so running this again leaves earlier or user-set
        // choices untouched.
        if (!hasOctopusUseBundledToolingProperty)
        {
            // Use an explicit value for Image as the default value is "" for missing Container Images.
            var useContainer = !string.IsNullOrWhiteSpace(action[Container]?[(object)Image]?.ToString());
            // The flag is stored as the string "True" or "False": bundled tooling is used only
            // when no container image is set, so an empty or whitespace image counts as no
            // container.
            action[PropertiesProperty][OctopusUseBundledTooling] = (!useContainer).ToString();
        }
    }
}
