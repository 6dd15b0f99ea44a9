/*
 * Creates a generic Kubernetes secret from step variables and returns a run-script command that
 * applies it. GetCommand reads the secret name and the raw JSON of secret values, deserialises
 * those values with the variable dictionary, and adds the step labels. GetCalamariCommand attaches
 * the shared deployment scripts and passes the secret name and the labels (as JSON) as computed
 * variables. When a secret exists, it writes a secrets file and also adds each data entry to the
 * command as a sensitive variable.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using Octopus.Extensibility.Actions;
using Octopus.Kubernetes.Resources;
using Octopus.Server.Extensibility.HostServices.Diagnostics;
using Octopus.Server.Extensibility.HostServices.Infrastructure;
using Octopus.Server.Extensibility.HostServices.Model;
using Octopus.Server.Extensibility.Sashimi.Server.Contracts.ActionHandlers;
using Octopus.Server.Extensibility.Sashimi.Server.Contracts.CommandBuilders;
using Octopus.Variables;

namespace Octopus.Kubernetes.ActionHandler
{
    internal class KubernetesDeploySecretActionHandler : KubernetesBaseActionHandler, IActionHandler
    {
        public override string Id => "Octopus.KubernetesDeploySecret";
        public string Name => "Configure and apply a Kubernetes Secret";
        public string? Description => null;
        public string? Keywords => "k8s,kubernetes";
        public bool ShowInStepTemplatePickerUI => true;
        public bool WhenInAChildStepRunInTheContextOfTheTargetMachine => true;
        public bool CanRunOnDeploymentTarget => true;
        public bool DeploymentTargetsDeterminesExecutionLocation => true;
        public ActionHandlerCategory[] Categories => [ActionHandlerCategory.BuiltInStep, KubernetesConstants.KubernetesActionHandlerCategory];

        public IEnumerable<string> Features => new[]
        {
            "Use the Octopus UI to configure a Kubernetes Secret",
            "No YAML files required"
        };

        public IActionHandlerCommand GetCommand(IActionHandlerContext context, ITaskLog taskLog)
        {
            EnsureValidKubernetesDeploymentTargetType(context);

            // The secret values are read with GetRaw rather than Get and are then deserialised
            // with the variable dictionary passed in.
            var secret = Resources.Secret.BuildGenericSecret(context.Variables.Get("Octopus.Action.KubernetesContainers.SecretName"),
                                                        context.Variables.GetRaw("Octopus.Action.KubernetesContainers.SecretValues").DeserializeJsonDictionary(context.Variables),
                                                        GetLabels(context));

            return GetCalamariCommand(context, secret);
        }

        /// <summary>
        /// Builds the run-script command with the deployment scripts and the computed name and
        /// label variables that the scripts read.
        /// </summary>
        IActionHandlerCommand GetCalamariCommand(IActionHandlerContext context, Resources.Secret secret)
        {
            EnsureValidKubernetesDeploymentTargetType(context);

            var commandBuilder = BuildKubernetesCalamariCommand(context, KnownCalamariCommands.RunScript)
                .WithVariable(Variables.KnownVariables.Action.Script.ScriptBodyBySyntax(ScriptSyntax.PowerShell), LoadScript("KubernetesDeployment.ps1"))
                .WithVariable(Variables.KnownVariables.Action.Script.ScriptBodyBySyntax(ScriptSyntax.Bash), LoadScript("KubernetesDeployment.sh"))
                .WithVariable("Octopus.Action.KubernetesContainers.ComputedSecretName", context.Variables.Get("Octopus.Action.KubernetesContainers.SecretName"))
                .WithVariable("Octopus.Action.KubernetesContainers.ComputedLabels", JsonConvert.SerializeObject(GetLabels(context)));

            //We create the Secret object here rather than the generation of the file in the exist calamari command as we need the variables
            //for the k8s secret to create
            if (secret != null)
            {
                // The secret is wrapped in a one-element collection because BuildSecretsFile takes
                // a collection of secrets.
                BuildSecretsFile([secret], commandBuilder);
                // Each data entry becomes a command variable named by its key and marked
                // sensitive, added after the secrets file has been written.
                secret.Data.ForEach(secretValue => commandBuilder.WithVariable(secretValue.Key, secretValue.Value, sensitive: true));
            }

            return commandBuilder;
        }
    }
}
