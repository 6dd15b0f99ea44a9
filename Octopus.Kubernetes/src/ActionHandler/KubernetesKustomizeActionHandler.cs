/*
 * Defines the Kustomize deployment step, which runs on the deployment target and builds its
 * Kustomize command in three steps. It first validates that the target is a Kubernetes target. It
 * then appends the substitute-in-files feature to the features already enabled on the action.
 * Finally it builds the command with that enabled-features variable and the staged package
 * argument.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Octopus.Server.Extensibility.HostServices.Diagnostics;
using Octopus.Server.Extensibility.Sashimi.Server.Contracts.ActionHandlers;
using Octopus.Server.Extensibility.Sashimi.Server.Contracts.CommandBuilders;
using Octopus.Server.Extensibility.Sashimi.Server.Contracts.Variables;
using Octopus.Variables;

namespace Octopus.Kubernetes.ActionHandler
{
    class KubernetesKustomizeActionHandler : KubernetesBaseActionHandler, IActionHandler
    {
        public override string Id => "Octopus.Kubernetes.Kustomize";
        public string Name => "Deploy with Kustomize";
        public string? Description => null;
        public string Keywords => "k8s,kubernetes";
        public bool ShowInStepTemplatePickerUI => true;
        public bool WhenInAChildStepRunInTheContextOfTheTargetMachine => true;
        public bool CanRunOnDeploymentTarget => true;
        public bool DeploymentTargetsDeterminesExecutionLocation => true;
        public ActionHandlerCategory[] Categories => [ActionHandlerCategory.BuiltInStep, KubernetesConstants.KubernetesActionHandlerCategory];
        public IEnumerable<string> Features => ["Source YAML files from a Git repository or package", "Use Kustomize to customize YAML files", "Apply to your Kubernetes cluster"];

        public IActionHandlerCommand GetCommand(IActionHandlerContext context, ITaskLog taskLog)
        {
            EnsureValidKubernetesDeploymentTargetType(context);

            // The existing enabled features are read as a list and the substitute-in-files feature
            // is appended to the end, so "A","B" becomes "A,B,Octopus.Features.SubstituteInFiles".
            var existingFeatures = context.Variables.GetStrings(KnownVariables.Action.EnabledFeatures);
            var enabledFeatures = string.Join(",", existingFeatures.Concat(["Octopus.Features.SubstituteInFiles"]));

            var builder = BuildKubernetesCalamariCommand(context, KubernetesCalamariCommands.Kustomize);

            // The enabled-features variable is set on the command from the joined list, replacing
            // the action's own value so the appended feature travels with the command.
            builder
                .WithVariable(KnownVariables.Action.EnabledFeatures, string.Join(",", enabledFeatures), false)
                .WithStagedPackageArgument();

            return builder;
        }
    }
}
