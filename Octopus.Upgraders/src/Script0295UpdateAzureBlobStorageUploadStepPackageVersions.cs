/*
 * Upgrades stored azure-blob-storage-upload actions in deployment processes, runbook processes,
 * action templates and template versions by setting their StepPackageVersion.
 */
using Newtonsoft.Json.Linq;
using Octopus.Upgraders.CommonUpgraders.Actions;
#nullable enable

namespace Octopus.Upgraders.UpgradeScripts;

internal class Script0295UpdateAzureBlobStorageUploadStepPackageVersions : ISpecificActionJsonUpgrader
{
    public string ActionType => "azure-blob-storage-upload";
    public AffectsActionsIn Affects => AffectsActionsIn.DeploymentProcess | AffectsActionsIn.RunbookProcess | AffectsActionsIn.ActionTemplate | AffectsActionsIn.ActionTemplateVersion;

    public void UpgradeAction(JObject actionJsonWithoutActionType)
    {
        // Replaces whatever version was there without checking it, so a repeat run leaves the same
        // value.
        actionJsonWithoutActionType["StepPackageVersion"] = "0.3.2";
    }
}
