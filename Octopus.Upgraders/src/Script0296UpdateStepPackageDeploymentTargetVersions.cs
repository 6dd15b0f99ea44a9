/*
 * Sets the Endpoint StepPackageVersion on Machine documents based on the Endpoint StepPackageId,
 * through the base class's per-document hook.
 */
using Newtonsoft.Json.Linq;
using Octopus.Upgraders.CommonUpgraders;
#nullable enable

namespace Octopus.Upgraders.UpgradeScripts;

internal class Script0296UpdateStepPackageDeploymentTargetVersions : SimpleJsonColumnUpgraderScript
{
    protected override string TableName => "Machine";
    protected override string FilterTerm => "StepPackageId";

    protected override void UpgradeDocument(JObject json, string documentId)
    {
        var stepPackageId = json["Endpoint"]["StepPackageId"].Value<string>();

        // Ids other than the two cases below fall through, and that document is left unchanged.
        switch (stepPackageId)
        {
            case "aws-ecs-target":
                // Each recognised target id gets a fixed version, overwriting any earlier one.
                json["Endpoint"]["StepPackageVersion"] = "0.0.17-alpha.4";

                break;
            case "azure-blob-container-target":
                json["Endpoint"]["StepPackageVersion"] = "0.3.2";

                break;
        }
    }
}
