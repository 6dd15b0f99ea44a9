/*
 * Sets StepPackageVersion to 0.4.0 on azure-blob-storage-upload actions in deployment and runbook
 * processes, action templates and action template versions.
 */
using Newtonsoft.Json.Linq;
using Octopus.Upgraders.CommonUpgraders.Actions;

namespace Octopus.Upgraders.UpgradeScripts;

class Script0298UpdateAzureBlobStorageUploadStepPackageVersions : ISpecificActionJsonUpgrader
{
    public string ActionType => "azure-blob-storage-upload";

    public AffectsActionsIn Affects => AffectsActionsIn.DeploymentProcess |
                                       AffectsActionsIn.RunbookProcess |
                                       AffectsActionsIn.ActionTemplate |
                                       AffectsActionsIn.ActionTemplateVersion;

    public void UpgradeAction(JObject actionJsonWithoutActionType)
    {
        // The indexer adds the key if it is missing and overwrites it otherwise, so a rerun gives
        // the same result.
        actionJsonWithoutActionType["StepPackageVersion"] = "0.4.0";
    }
}
