/*
 * Defines the step that runs a kubectl script on the deployment target. It rejects raw scripts and
 * validates that the target is a Kubernetes target. It then builds the run-script command. A
 * staged package argument is added only when the script comes from a package or a Git repository.
 * Inline scripts get no staged package argument.
 */
using System;
using System.Linq;
using Octopus.Extensibility.Actions;
using Octopus.Server.Extensibility.HostServices.Diagnostics;
using Octopus.Server.Extensibility.Sashimi.Server.Contracts;
using Octopus.Server.Extensibility.Sashimi.Server.Contracts.ActionHandlers;
using Octopus.Server.Extensibility.Sashimi.Server.Contracts.CommandBuilders;
using Octopus.Server.Extensibility.Sashimi.Server.Contracts.Variables;
using Octopus.Variables;

namespace Octopus.Kubernetes.ActionHandler
{
    class KubernetesRunScriptActionHandler : KubernetesBaseActionHandler, IActionHandler
    {
        public override string Id => "Octopus.KubernetesRunScript";

        public string Name => "Run a kubectl script";
        public string? Description => null;
        public string Keywords => "k8s,kubernetes";
        public bool ShowInStepTemplatePickerUI => true;
        public bool WhenInAChildStepRunInTheContextOfTheTargetMachine => true;
        public bool CanRunOnDeploymentTarget => true;
        public bool DeploymentTargetsDeterminesExecutionLocation => true;
        public ActionHandlerCategory[] Categories => [ActionHandlerCategory.BuiltInStep, KubernetesConstants.KubernetesActionHandlerCategory, ActionHandlerCategory.Script];
        public System.Collections.Generic.IEnumerable<string> Features => ["Write a script inline, or source from a Git repository or package", "Run with kubectl context authenticated to a Kubernetes cluster"];

        public IActionHandlerCommand GetCommand(IActionHandlerContext context, ITaskLog taskLog)
        {
            // Raw scripts are refused before any target validation or command building, so such an
            // action fails with this message whatever its target is.
            if (context.Variables.GetFlag(KnownVariables.UseRawScript, false))
                throw new InvalidOperationException("Kubernetes steps do not support raw scripts");

            EnsureValidKubernetesDeploymentTargetType(context);

            var builder = BuildKubernetesCalamariCommand(context, KnownCalamariCommands.RunScript);

            // These are the script sources whose files are fetched and staged before the script
            // runs, unlike inline scripts.
            var storedScriptSources = new[]
            {
                KnownVariableValues.Action.Script.ScriptSource.Package,
                KnownVariableValues.Action.Script.ScriptSource.GitRepository
            };

            var scriptSource = context.Variables.Get(KnownVariables.Action.Script.ScriptSource);

            // The match ignores case, so "package" and "Package" both count. An unset source
            // compares unequal to every entry, so no staged package argument is added.
            if (storedScriptSources.Any(src => src.Equals(scriptSource, StringComparison.OrdinalIgnoreCase)))
                builder.WithStagedPackageArgument();

            return builder;
        }

    }
}
