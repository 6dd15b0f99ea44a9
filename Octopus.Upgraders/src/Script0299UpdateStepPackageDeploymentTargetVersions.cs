/*
 * Sets the endpoint's StepPackageVersion on Machine documents whose JSON mentions StepPackageId,
 * choosing the version by the endpoint's step package id.
 */
using Newtonsoft.Json.Linq;
using Octopus.Upgraders.CommonUpgraders;

namespace Octopus.Upgraders.UpgradeScripts;

class Script0299UpdateStepPackageDeploymentTargetVersions : SimpleJsonColumnUpgraderScript
{
    protected override string TableName => "Machine";
    protected override string FilterTerm => "StepPackageId";

    protected override void UpgradeDocument(JObject json, string documentId)
    {
        // Assumes every matched document has an Endpoint object.
        var stepPackageId = json["Endpoint"]["StepPackageId"].Value<string>();

        // aws-ecs-target becomes 0.3.0 and azure-blob-container-target becomes 0.4.0. Any other id
        // leaves the document unchanged.
        switch (stepPackageId)
        {
            case "aws-ecs-target":
                json["Endpoint"]["StepPackageVersion"] = "0.3.0";
                break;
            case "azure-blob-container-target":
                json["Endpoint"]["StepPackageVersion"] = "0.4.0";
                break;

            // ignore the rest
        }
    }
}
