/*
 * Upgrades stored actions of type aws-ecs in deployment processes, runbook processes, action
 * templates and template versions by setting their StepPackageVersion.
 */
using Newtonsoft.Json.Linq;
using Octopus.Upgraders.CommonUpgraders.Actions;
#nullable enable

namespace Octopus.Upgraders.UpgradeScripts;

internal class Script0294UpdateAwsEcsStepPackageVersions : ISpecificActionJsonUpgrader
{
    public string ActionType => "aws-ecs";
    public AffectsActionsIn Affects => AffectsActionsIn.DeploymentProcess | AffectsActionsIn.RunbookProcess | AffectsActionsIn.ActionTemplate | AffectsActionsIn.ActionTemplateVersion;

    public void UpgradeAction(JObject actionJsonWithoutActionType)
    {
        // Overwrites any existing value without checking it, so running the upgrade again gives
        // the same result.
        actionJsonWithoutActionType["StepPackageVersion"] = "0.0.17-alpha.4";
    }
}
