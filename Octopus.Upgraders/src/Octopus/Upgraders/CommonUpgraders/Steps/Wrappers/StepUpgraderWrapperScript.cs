/*
 * Feeds every entry of a process document's Steps array to a step upgrader, after rows are
 * narrowed by the upgrader's own filter term.
 */
using System.Linq;
using Newtonsoft.Json.Linq;

namespace Octopus.Upgraders.CommonUpgraders.Steps.Wrappers;

internal abstract class StepUpgraderWrapperScript : SimpleJsonColumnUpgraderScript
{
    private readonly IStepJsonUpgrader stepJsonUpgrader;

    protected StepUpgraderWrapperScript(IStepJsonUpgrader stepJsonUpgrader)
    {
        this.stepJsonUpgrader = stepJsonUpgrader;
    }

    public override string Name => stepJsonUpgrader.GetType().Name + " - " + TableName;
    protected override string FilterTerm => stepJsonUpgrader.FilterTerm;

    protected override void UpgradeDocument(JObject json, string documentId)
    {
        // Unlike the action wrappers there is no per-step type check, so the upgrader sees all
        // steps of each matched document.
        var steps = json["Steps"].Value<JArray>().Cast<JObject>().ToList();
        foreach (var step in steps)
        {
            stepJsonUpgrader.UpgradeStep(step);
        }
    }
}
