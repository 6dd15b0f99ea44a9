/*
 * Builds the command for the step that configures and applies a Kubernetes ConfigMap. GetCommand
 * first rejects unsupported target types and then builds a run-script command carrying both the
 * PowerShell and Bash deployment scripts, the computed ConfigMap name, the labels as JSON and an
 * enabled flag. A ConfigMap model is then built from the same name, the raw value JSON, the
 * variables and the labels, and attached as configmap.yml.
 */
namespace Octopus.Kubernetes.ActionHandler;

using System.Collections.Generic;
using Newtonsoft.Json;
using Octopus.Extensibility.Actions;
using Octopus.Kubernetes.Resources.Configmap;
using Octopus.Server.Extensibility.HostServices.Diagnostics;
using Octopus.Server.Extensibility.Sashimi.Server.Contracts;
using Octopus.Server.Extensibility.Sashimi.Server.Contracts.ActionHandlers;
using Octopus.Server.Extensibility.Sashimi.Server.Contracts.CommandBuilders;
using Octopus.Variables;

class KubernetesDeployConfigMapActionHandler : KubernetesBaseActionHandler, IActionHandler
{
    public override string Id => "Octopus.KubernetesDeployConfigMap";
    public string Name => "Configure and apply a Kubernetes ConfigMap";
    public string Description => null;
    public string Keywords => "k8s,kubernetes";
    public bool ShowInStepTemplatePickerUI => true;
    public bool WhenInAChildStepRunInTheContextOfTheTargetMachine => true;
    public bool CanRunOnDeploymentTarget => true;
    public bool DeploymentTargetsDeterminesExecutionLocation => true;
    public ActionHandlerCategory[] Categories => [ActionHandlerCategory.BuiltInStep, KubernetesConstants.KubernetesActionHandlerCategory];
    public IEnumerable<string> Features => ["Use the Octopus UI to configure a Kubernetes ConfigMap", "No YAML files required"];

    public IActionHandlerCommand GetCommand(IActionHandlerContext context, ITaskLog taskLog)
    {
        // The target check runs first, so an invalid target throws before any script is loaded or
        // any command is built.
        EnsureValidKubernetesDeploymentTargetType(context);
        return GetCalamariCommand(context);
    }

    IActionHandlerCommand GetCalamariCommand(IActionHandlerContext context)
    {
        // Both script bodies are attached, so either syntax can run the deployment; the labels are
        // serialized to JSON for the script.
        var commandBuilder = BuildKubernetesCalamariCommand(context, KnownCalamariCommands.RunScript)
            .WithVariable(KnownVariables.Action.Script.ScriptBodyBySyntax(ScriptSyntax.PowerShell), LoadScript("KubernetesDeployment.ps1"))
            .WithVariable(KnownVariables.Action.Script.ScriptBodyBySyntax(ScriptSyntax.Bash), LoadScript("KubernetesDeployment.sh"))
            .WithVariable("Octopus.Action.KubernetesContainers.ComputedConfigMapName", context.Variables.Get("Octopus.Action.KubernetesContainers.ConfigMapName"))
            .WithVariable("Octopus.Action.KubernetesContainers.ComputedLabels", JsonConvert.SerializeObject(GetLabels(context)))
            .WithVariable("Octopus.Action.KubernetesContainers.KubernetesConfigMapEnabled", bool.TrueString);

        // The values are read with GetRaw rather than Get, and the variable collection is passed
        // alongside them. GetLabels is called a second time here with the same context.
        var configMap = new ConfigMapBuilder()
            .WithName(context.Variables.Get("Octopus.Action.KubernetesContainers.ConfigMapName"))
            .WithUnevaluatedJsonKeyValues(context.Variables.GetRaw("Octopus.Action.KubernetesContainers.ConfigMapValues"))
            .WithVariables(context.Variables)
            .WithLabels(GetLabels(context))
            .Build();

        // BuildConfigMapFile adds the configmap.yml data file to the builder that is then
        // returned.
        BuildConfigMapFile(configMap, commandBuilder);
        return commandBuilder;
    }
}
