/*
 * Converts a kustomize step-package action, held as JSON, into the Properties-based form of the
 * built-in Kustomize action type. UpgradeAction reads settings from the Inputs object and writes
 * each one that is present into Properties as a string through AddOrUpdateActionProperties. It
 * then deletes Inputs and StepPackageVersion, strips step-package reference ids from package and
 * Git dependency entries, and renames ActionType, logging the JSON before and after.
 */
#nullable enable
using System.Linq;
using Newtonsoft.Json.Linq;
using Octopus.Upgraders.CommonUpgraders.Actions;
using Serilog;

namespace Octopus.Upgraders.UpgradeScripts;

class Script0420MigrateKustomizeStepPackageActionJson : ISpecificActionJsonUpgrader
{
    private readonly ILogger logger;
    private const string ToActionType = "Octopus.Kubernetes.Kustomize";

    public Script0420MigrateKustomizeStepPackageActionJson(ILogger logger)
    {
        this.logger = logger;
    }

    public string ActionType => "kustomize";

    public AffectsActionsIn Affects => AffectsActionsIn.DeploymentProcess
        | AffectsActionsIn.RunbookProcess
        | AffectsActionsIn.ActionTemplate
        | AffectsActionsIn.ActionTemplateVersion;

    public void UpgradeAction(JObject action)
    {
        logger.Information($"Performing {nameof(Script0420MigrateKustomizeStepPackageActionJson)} Upgrade Action JSON");
        logger.Information($"Before:\n{action}");

        // Every lookup below uses ?. so a missing Inputs or nested object yields null, and the
        // matching property is then not written at all.
        var originalInputs = action["Inputs"];

        var overlayPath = originalInputs?["overlayPath"];

        var filesToTarget = originalInputs?["substituteFiles"]?["filesToTarget"];

        var kubernetesObjectStatus = originalInputs?["kubernetesObjectStatus"];
        var deploymentTimeout = kubernetesObjectStatus?["timeout"];
        var waitForJobs = kubernetesObjectStatus?["waitForJobs"];
        var resourceStatusCheck = kubernetesObjectStatus?["enabled"];

        AddOrUpdateActionProperties(action, "Octopus.Action.Kubernetes.Kustomize.OverlayPath", overlayPath);
        AddOrUpdateActionProperties(action, "Octopus.Action.SubstituteInFiles.TargetFiles", filesToTarget);

        AddOrUpdateActionProperties(action, "Octopus.Action.Kubernetes.ResourceStatusCheck", resourceStatusCheck);
        AddOrUpdateActionProperties(action, "Octopus.Action.Kubernetes.WaitForJobs", waitForJobs);
        AddOrUpdateActionProperties(action, "Octopus.Action.Kubernetes.DeploymentTimeout", deploymentTimeout);
        // Written on every call, even when Inputs is absent.
        AddOrUpdateActionProperties(action,
            "Octopus.Action.Script.ScriptSource",
            new JValue("GitRepository"));

        // Removed only after every read above; the values have already been copied into Properties
        // as strings.
        action.Remove("Inputs");
        action.Remove("StepPackageVersion");

        RemoveStepPackageReferenceIds(action, "Packages");
        RemoveStepPackageReferenceIds(action, "GitDependencies");

        // ActionType is only overwritten when the key already exists; it is never added.
        if (action.ContainsKey("ActionType"))
            action["ActionType"] = ToActionType;

        logger.Information($"After:\n{action}");
    }

    /// <summary>
    /// Stores value.ToString() under key in Properties, creating the object when absent. For a
    /// JValue this gives the bare value, so a timeout of 180 becomes "180" and a true flag becomes
    /// "True". A null token writes nothing.
    /// </summary>
    static void AddOrUpdateActionProperties(JObject obj, string key, JToken? value)
    {
        if (value is null) return;

        // If Properties exists but is not a JObject, it is replaced by a new object holding only
        // this key.
        if (obj.TryGetValue("Properties", out var properties)
            && properties is JObject propertiesObject)
        {
            propertiesObject[key] = value.ToString();
            return;
        }

        var newPropertiesObject = new JObject { { key, value.ToString() } };
        obj["Properties"] = newPropertiesObject;
    }

    /// <summary>
    /// When the named member is an array, removes StepPackageInputsReferenceId from each object
    /// element; other elements, and elements without the key, stay as they are.
    /// </summary>
    static void RemoveStepPackageReferenceIds(JObject action, string dependencyType)
    {
        if (action.TryGetValue(dependencyType, out var collection)
            && collection is JArray dependencyCollection)
        {
            var dependencyCollectionJObjects = dependencyCollection.Children().Where(x => x is JObject);
            foreach (var o in dependencyCollectionJObjects)
            {
                ((JObject)o).Remove("StepPackageInputsReferenceId");
            }
        }
    }
}
