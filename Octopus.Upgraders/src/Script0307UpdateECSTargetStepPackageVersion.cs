/*
 * Sets StepPackageVersion to 1.0.0 on Machine endpoints whose StepPackageId is aws-ecs-target.
 */
using Newtonsoft.Json.Linq;
using Octopus.Upgraders.CommonUpgraders;

namespace Octopus.Upgraders.UpgradeScripts;

class Script0307UpdateECSTargetStepPackageVersion : SimpleJsonColumnUpgraderScript
{
    protected override string TableName => "Machine";
    protected override string FilterTerm => "StepPackageId";

    protected override void UpgradeDocument(JObject json, string documentId)
    {
        // Assumes every matched document has an Endpoint object.
        var stepPackageId = json["Endpoint"]["StepPackageId"].Value<string>();

        // Other step package ids leave the document unchanged.
        if (stepPackageId == "aws-ecs-target")
        {
            json["Endpoint"]["StepPackageVersion"] = "1.0.0";
        }
    }
}
