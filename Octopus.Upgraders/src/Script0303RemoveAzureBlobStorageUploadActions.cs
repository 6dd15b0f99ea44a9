/*
 * Removes azure-blob-storage-upload actions from steps whose JSON mentions StepPackageVersion, in
 * deployment and runbook processes. A step whose actions are all removed keeps an empty Actions
 * array.
 */
using Newtonsoft.Json.Linq;
using Octopus.Upgraders.CommonUpgraders;
using Octopus.Upgraders.CommonUpgraders.Steps;

namespace Octopus.Upgraders.UpgradeScripts;

class Script0303RemoveAzureBlobStorageUploadActions : IStepJsonUpgrader
{
    public string FilterTerm => "StepPackageVersion";

    public AffectsStepsIn Affects => AffectsStepsIn.DeploymentProcess | AffectsStepsIn.RunbookProcess;

    public void UpgradeStep(JObject step)
    {
        // Value<JArray>() returns the array token itself, so the removals below change the step's
        // own array.
        var actions = step["Actions"].Value<JArray>();

        // We are iterating a copy of the Actions JArray so we can remove actions from it.

        var blobStorageActions = actions
            .ToList()
            .Cast<JObject>()
            .Where(action => action["ActionType"].ToString() == "azure-blob-storage-upload")
            .ToList();

        // The matches were collected into a separate list first, so removing them does not disturb
        // this loop.
        foreach (var blobStorageAction in blobStorageActions)
        {
            // The item is removed by instance, which the list holds.
            actions.Remove(blobStorageAction);
        }

        step["Actions"] = actions;
    }
}
