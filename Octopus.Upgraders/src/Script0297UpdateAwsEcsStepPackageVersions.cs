/*
 * Sets StepPackageVersion on stored aws-ecs actions in processes, runbooks, action templates and
 * template versions.
 */
using Newtonsoft.Json.Linq;
using Octopus.Upgraders.CommonUpgraders.Actions;
#nullable enable

namespace Octopus.Upgraders.UpgradeScripts;

internal class Script0297UpdateAwsEcsStepPackageVersions : ISpecificActionJsonUpgrader
{
    public string ActionType => "aws-ecs";
    public AffectsActionsIn Affects => AffectsActionsIn.DeploymentProcess | AffectsActionsIn.RunbookProcess | AffectsActionsIn.ActionTemplate | AffectsActionsIn.ActionTemplateVersion;

    public void UpgradeAction(JObject actionJsonWithoutActionType)
    {
        // If both this script and the earlier aws-ecs script run, this value overwrites the one
        // the earlier script wrote.
        actionJsonWithoutActionType["StepPackageVersion"] = "0.3.0";
    }
}
