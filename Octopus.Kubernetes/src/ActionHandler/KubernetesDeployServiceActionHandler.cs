/*
 * Builds a Kubernetes Service from step variables and returns a run-script command that applies
 * it. GetCommand checks the target type and reads the name, annotations, ports, type, cluster IP
 * and load balancer IP. It also adds the step labels and a selector label dictionary parsed from
 * JSON. GetCalamariCommand attaches the shared PowerShell and Bash deployment scripts and turns on
 * file substitution for .yml files. It writes the serialized service as a data file only when one
 * was built.
 */
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Octopus.Extensibility.Actions;
using Octopus.Kubernetes.Resources;
using Octopus.Server.Extensibility.HostServices.Diagnostics;
using Octopus.Server.Extensibility.HostServices.Model;
using Octopus.Server.Extensibility.Sashimi.Server.Contracts.ActionHandlers;
using Octopus.Server.Extensibility.Sashimi.Server.Contracts.CommandBuilders;
using Octopus.Variables;

namespace Octopus.Kubernetes.ActionHandler
{
    internal class KubernetesDeployServiceActionHandler : KubernetesBaseActionHandler, IActionHandler
    {
        public override string Id => "Octopus.KubernetesDeployService";
        public string Name => "Configure and apply a Kubernetes Service";
        public string? Description => null;
        public string? Keywords => "k8s,kubernetes";
        public bool ShowInStepTemplatePickerUI => true;
        public bool WhenInAChildStepRunInTheContextOfTheTargetMachine => true;
        public bool CanRunOnDeploymentTarget => true;
        public bool DeploymentTargetsDeterminesExecutionLocation => true;
        public ActionHandlerCategory[] Categories => [ActionHandlerCategory.BuiltInStep, KubernetesConstants.KubernetesActionHandlerCategory];

        public IEnumerable<string> Features => new[]
        {
            "Use the Octopus UI to configure a Kubernetes Service",
            "No YAML files required"
        };

        public IActionHandlerCommand GetCommand(IActionHandlerContext context, ITaskLog taskLog)
        {
            EnsureValidKubernetesDeploymentTargetType(context);

            // Most settings are passed to BuildService as the raw variable strings. The selector
            // labels are first run through GetJsonObject and then deserialised by Json.NET into a
            // string-to-string dictionary.
            var service = Resources.Service.Service.BuildService(context.Variables.Get("Octopus.Action.KubernetesContainers.ServiceName"),
                                                                 context.Variables.Get("Octopus.Action.KubernetesContainers.LoadBalancerAnnotations"),
                                                                 context.Variables.Get("Octopus.Action.KubernetesContainers.ServicePorts"),
                                                                 context.Variables.Get("Octopus.Action.KubernetesContainers.ServiceType"),
                                                                 context.Variables.Get("Octopus.Action.KubernetesContainers.ServiceClusterIp"),
                                                                 context.Variables.Get("Octopus.Action.KubernetesContainers.ServiceLoadBalancerIp"),
                                                                 GetLabels(context),
                                                                 JsonConvert.DeserializeObject<Dictionary<string, string>>(context.Variables.Get("Octopus.Action.KubernetesContainers.SelectorLabels").GetJsonObject()));

            return GetCalamariCommand(context, service);
        }

        /// <summary>
        /// The service parameter is nullable; when it is null, the command carries only the scripts
        /// and variables, with no service data file.
        /// </summary>
        IActionHandlerCommand GetCalamariCommand(IActionHandlerContext context, Resources.Service.Service? service)
        {
            var commandBuilder = BuildKubernetesCalamariCommand(context, KnownCalamariCommands.RunScript)
                .WithVariable(Variables.KnownVariables.Action.Script.ScriptBodyBySyntax(ScriptSyntax.PowerShell), LoadScript("KubernetesDeployment.ps1"))
                .WithVariable(Variables.KnownVariables.Action.Script.ScriptBodyBySyntax(ScriptSyntax.Bash), LoadScript("KubernetesDeployment.sh"))
                .WithVariable(Variables.KnownVariables.Action.EnabledFeatures,
                              string.Join(",", context.Variables
                                                      .GetStrings(Variables.KnownVariables.Action.EnabledFeatures).Concat(["Octopus.Features.SubstituteInFiles"])))
                .WithVariable(Variables.KnownVariables.Action.SubstituteInFiles.Targets, "**/*.yml");

            if (service != null) commandBuilder.WithDataFileNoBom(GenerateSerializer(false).Serialize(service), ServiceFileName);

            return commandBuilder;
        }
    }
}
