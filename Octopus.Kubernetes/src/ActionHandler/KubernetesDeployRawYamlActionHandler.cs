/*
 * Builds the Calamari "kubernetes-apply-raw-yaml" command for a step that applies YAML to a
 * cluster. Before branching, it adds the file substitution and JSON configuration features to
 * those already enabled. Inline YAML is parsed into labelled custom resources and written as a
 * data file under CustomResourceName, with substitution over .yml and .yaml files. Any other
 * script source passes the step's file name setting through as the substitution target and adds
 * the staged package as the input.
 */
using System.Collections.Generic;
using System.Linq;
using Octopus.CoreUtilities.Extensions;
using Octopus.Kubernetes.Resources.CustomResource;
using Octopus.Server.Extensibility.HostServices.Diagnostics;
using Octopus.Server.Extensibility.HostServices.Model;
using Octopus.Server.Extensibility.Sashimi.Server.Contracts;
using Octopus.Server.Extensibility.Sashimi.Server.Contracts.ActionHandlers;
using Octopus.Server.Extensibility.Sashimi.Server.Contracts.CommandBuilders;

namespace Octopus.Kubernetes.ActionHandler
{
    internal class KubernetesDeployRawYamlActionHandler : KubernetesBaseActionHandler, IActionHandler
    {
        public override string Id => "Octopus.KubernetesDeployRawYaml";
        public string Name => "Deploy Kubernetes YAML";
        public string? Description => null;
        public string Keywords => "k8s,kubernetes";
        public bool ShowInStepTemplatePickerUI => true;
        public bool WhenInAChildStepRunInTheContextOfTheTargetMachine => true;
        public bool CanRunOnDeploymentTarget => true;
        public bool DeploymentTargetsDeterminesExecutionLocation => true;

        public ActionHandlerCategory[] Categories =>
        [
            ActionHandlerCategory.BuiltInStep, KubernetesConstants.KubernetesActionHandlerCategory, ActionHandlerCategory.Featured
        ];

        public IEnumerable<string> Features => new[]
        {
            "Source YAML files from a Git repository or package",
            "Apply to your Kubernetes cluster"
        };

        public IActionHandlerCommand GetCommand(IActionHandlerContext context, ITaskLog taskLog)
        {
            EnsureValidKubernetesDeploymentTargetType(context);

            // The two features are appended after the action's own enabled features, and the list
            // is joined with commas. For example, an action with feature A becomes
            // "A,Octopus.Features.SubstituteInFiles,Octopus.Features.JsonConfigurationVariables".
            var enabledFeatures = string.Join(",", context.Variables.GetStrings(Variables.KnownVariables.Action.EnabledFeatures)
                                                          .Concat(new[]
                                                          {
                                                              "Octopus.Features.SubstituteInFiles",
                                                              "Octopus.Features.JsonConfigurationVariables"
                                                          }));

            var commandBuilder = BuildKubernetesCalamariCommand(context, "kubernetes-apply-raw-yaml")
                .WithVariable(Variables.KnownVariables.Action.EnabledFeatures, string.Join(",", enabledFeatures));

            // Only an exact match with the Inline value takes this branch; any other value,
            // including a missing one, is handled as package-sourced YAML.
            if (context.Variables.Get(Variables.KnownVariables.Action.Script.ScriptSource) == KnownVariableValues.Action.Script.ScriptSource.Inline)
            {
                // Parses the inline YAML into custom resources and adds the step labels to them;
                // ToList enumerates the result once, before it is serialized.
                var customResources = CustomResource.BuildCustomResource(context.Variables.Get("Octopus.Action.KubernetesContainers.CustomResourceYaml"), GetLabels(context)).ToList();

                // The file name variable and the data file both use CustomResourceName, so the
                // value the command is given matches the file that is actually written.
                commandBuilder.WithVariable("Octopus.Action.KubernetesContainers.CustomResourceYamlFileName", CustomResourceName)
                              .WithVariable(Variables.KnownVariables.Action.SubstituteInFiles.Targets, "**/*.{yml,yaml}")
                              .WithDataFileNoBom(customResources.ToArray().Map(BuildYaml), CustomResourceName);
            }
            else
            {
                // In package mode the step's file name setting is used directly as the
                // substitution target pattern, and the files come from the staged package.
                commandBuilder.WithVariable(Variables.KnownVariables.Action.SubstituteInFiles.Targets, context.Variables.Get("Octopus.Action.KubernetesContainers.CustomResourceYamlFileName"))
                              .WithStagedPackageArgument();
            }

            return commandBuilder;
        }
    }
}
