/*
 * Adds server-side apply settings to Kubernetes steps in deployment and runbook processes.
 * UpgradeAction checks the action's ActionType against a fixed list of Kubernetes step types. On a
 * match it adds the Enabled and ForceConflicts properties, each as the string "False", but only
 * where they are absent. Existing values are kept, so a second run changes nothing.
 */
using System.Collections.Generic;
using DbUp.Engine.Output;
using Newtonsoft.Json.Linq;
using Octopus.Core.Initialization;
using Octopus.Upgraders.CommonUpgraders.Actions;
using Octopus.Upgraders.ExportSet;

namespace Octopus.Upgraders.UpgradeScripts;

public class Script0435AddServerSideApplyPropertiesToKubernetesSteps : IGeneralActionJsonUpgrader
{
    AffectsActionsIn IActionJsonUpgrader.Affects => AffectsActionsIn.DeploymentProcess | AffectsActionsIn.RunbookProcess;

    public string FilterTerm => null;
    
    
    public void UpgradeAction(JObject actionJson)
    {
        // Actions without an ActionType are left untouched. ToString gives the token's text for
        // the lookup.
        if(actionJson.TryGetValue("ActionType", out var actionType) && IsKubernetesStep(actionType.ToString()))
        {
            AddMissingProperties(actionJson);
        }
    }

    /// <summary>
    /// Matching is exact and case-sensitive against the seven listed types. A null actionType
    /// returns false.
    /// </summary>
    static bool IsKubernetesStep(string? actionType)
    {
        var kubernetesStepTypes = new List<string>
        {
            "Octopus.KubernetesDeployContainers",
            "Octopus.KubernetesDeployRawYaml",
            "Octopus.KubernetesDeployService",
            "Octopus.KubernetesDeployIngress",
            "Octopus.KubernetesDeployConfigMap",
            "Octopus.KubernetesDeploySecret",
            "Octopus.Kubernetes.Kustomize"
        };

        return kubernetesStepTypes.Contains(actionType);
    }

    static void AddMissingProperties(JObject action)
    {
        // If Properties is missing or is not a JSON object, the action is left unchanged.
        if (action.TryGetValue("Properties", out var properties))
        {
            if (properties is JObject propsObject)
            {
                if (!propsObject.ContainsKey("Octopus.Action.Kubernetes.ServerSideApply.Enabled"))
                {
                    propsObject.Add("Octopus.Action.Kubernetes.ServerSideApply.Enabled", "False");
                }
                
                if (!propsObject.ContainsKey("Octopus.Action.Kubernetes.ServerSideApply.ForceConflicts"))
                {
                    propsObject.Add("Octopus.Action.Kubernetes.ServerSideApply.ForceConflicts", "False");
                }
            }
        }
    }
}
