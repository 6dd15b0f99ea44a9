/*
 * Targets Octopus.AzureAppService actions that deploy as containers. When the first package is
 * acquired on the server, it is switched to NotAcquired and download on the target is turned off.
 * Applies in deployment and runbook processes, action templates and template versions.
 */
using Newtonsoft.Json.Linq;
using Octopus.Upgraders.CommonUpgraders.Actions;

namespace Octopus.Upgraders.UpgradeScripts;

class Script0302SetAzureAppServiceToPackageAcquisitionLocationNotAcquiredIfUsingContainerReference : ISpecificActionJsonUpgrader
{
    const string StepType = "Octopus.AzureAppService";
    const string PackagesProperty = "Packages";
    const string PropertiesProperty = "Properties";

    public AffectsActionsIn Affects => AffectsActionsIn.DeploymentProcess |
                                       AffectsActionsIn.RunbookProcess |
                                       AffectsActionsIn.ActionTemplate |
                                       AffectsActionsIn.ActionTemplateVersion;
    public string ActionType => StepType;

    public void UpgradeAction(JObject action)
    {
        // The indexer gives null when the key is absent, so actions with no deployment type are
        // skipped.
        var deploymentType = action[PropertiesProperty]["Octopus.Action.Azure.DeploymentType"];

        // The comparison ignores case, so "container" also matches.
        if (deploymentType is not null && deploymentType.ToString().Equals("Container", StringComparison.OrdinalIgnoreCase))
        {
            // Only the first package entry is examined. At least one entry must exist for a
            // container action.
            var packages = action[PackagesProperty][0];
            var packageAcquisitionLocation = packages["AcquisitionLocation"];

            // For example, "server" becomes NotAcquired, while any other location, or none, is
            // left as it is.
            if (packageAcquisitionLocation is not null && packageAcquisitionLocation.ToString().Equals("Server", StringComparison.OrdinalIgnoreCase))
            {
                packages["AcquisitionLocation"] = "NotAcquired";
                // Set together with the acquisition change and stored as the string "False".
                action[PropertiesProperty]["Octopus.Action.Package.DownloadOnTentacle"] = "False";
            }
        }
    }
}
