using Newtonsoft.Json.Linq;
using Octopus.Upgraders.CommonUpgraders;
using Octopus.Upgraders.CommonUpgraders.Steps;

namespace Octopus.Upgraders.UpgradeScripts;

class Script0301FixPackageAcquisitionForSteps : IStepJsonUpgrader
{
    private const string RequiredPackageAcquisitionValue = "AfterPackageAcquisition";

    public string FilterTerm => "PackageRequirement";

    public AffectsStepsIn Affects => AffectsStepsIn.DeploymentProcess | AffectsStepsIn.RunbookProcess;

    public void UpgradeStep(JObject step)
    {
        // Only actions that have both StepPackageVersion and Inputs count. If one such action
        // exists and the step uses any other package requirement, the whole step is forced to
        // AfterPackageAcquisition.
        var shouldMakeChange = step["Actions"].Value<JArray>()
            .Cast<JObject>()
            .ToList()
            .Any(action =>
                action["StepPackageVersion"] != null && action["Inputs"] != null) &&
                                step["PackageRequirement"].Value<string>() !=
                                RequiredPackageAcquisitionValue;

        //if we have one of these and it is the opposite package requirement then we need to change it as this is not a valid combination
        //for upload, invoke script or a single script
        if (shouldMakeChange)
            step["PackageRequirement"] = RequiredPackageAcquisitionValue;
    }
}
