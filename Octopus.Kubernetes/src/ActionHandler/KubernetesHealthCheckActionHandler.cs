/*
 * Builds the health check for a Kubernetes target as a run-script command. It reads the embedded
 * PowerShell and Bash health check scripts and replaces two placeholders in each. One placeholder
 * becomes the machine id; the other becomes a SHA-256 hash of the cluster URL and namespace. Both
 * finished script bodies are then set on the command.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using Octopus.Extensibility.Actions;
using Octopus.Server.Extensibility.HostServices.Diagnostics;
using Octopus.Server.Extensibility.HostServices.Model;
using Octopus.Server.Extensibility.Sashimi.Server.Contracts.ActionHandlers;
using Octopus.Server.Extensibility.Sashimi.Server.Contracts.CommandBuilders;
using Octopus.Server.Extensibility.Sashimi.Server.Contracts.Variables;
using Octopus.Variables;

namespace Octopus.Kubernetes.ActionHandler
{
    internal class KubernetesHealthCheckActionHandler : KubernetesBaseActionHandler, IActionHandler
    {
        public override string Id => "Octopus.HealthCheck.Kubernetes";
        public string Name => "Run a health check on a Kubernetes target";
        public string Description => "Runs kubectl to check the health of a Kubernetes target";
        public string Keywords => "k8s,kubernetes";
        public bool ShowInStepTemplatePickerUI => false;
        public bool WhenInAChildStepRunInTheContextOfTheTargetMachine => false;
        public bool CanRunOnDeploymentTarget => true;
        public bool DeploymentTargetsDeterminesExecutionLocation => true;
        public ActionHandlerCategory[] Categories => [ActionHandlerCategory.BuiltInStep, KubernetesConstants.KubernetesActionHandlerCategory];
        public IEnumerable<string>? Features => null;

        public IActionHandlerCommand GetCommand(IActionHandlerContext context, ITaskLog taskLog)
        {
            const string machineIdExpression = "%DEPLOYMENTTARGETID%";
            const string thumbprintExpression = "%THUMBPRINT%";

            // Hashes the UTF-8 bytes with SHA-256 and Base64-encodes the 32-byte digest, so the
            // result is always 44 characters long.
            static string Sha256(string input) => Convert.ToBase64String(SHA256.Create().ComputeHash(Encoding.UTF8.GetBytes(input)));

            static string GetHashedThumbprint(IImmutableVariableDictionary variables)
            {
                // The thumbprint text is the cluster URL and the namespace joined by a colon; for
                // example, "u" and "n" give "u:n". Missing values concatenate as empty strings, so
                // both missing gives ":".
                string BuildThumbprint() => variables.Get(SpecialVariables.Action.Kubernetes.ClusterUrl) + ":" + variables.Get(SpecialVariables.Action.Kubernetes.Namespace);

                return Sha256(BuildThumbprint());
            }

            var deploymentTargetId = context.Variables.Get("Octopus.Machine.Id");

            var powershell = ReadScriptResource("KubernetesHealthCheck.ps1");
            // Replace substitutes every occurrence of the placeholder. If the machine id is null,
            // .NET treats the replacement as empty and the placeholder is removed.
            powershell = powershell.Replace(machineIdExpression, deploymentTargetId!);
            powershell = powershell.Replace(thumbprintExpression, GetHashedThumbprint(context.Variables));

            // The Bash script gets the same two substitutions; the thumbprint is hashed again from
            // the same variables, so both scripts receive the same value.
            var bash = ReadScriptResource("KubernetesHealthCheck.sh");
            bash = bash.Replace(machineIdExpression, deploymentTargetId!);
            bash = bash.Replace(thumbprintExpression, GetHashedThumbprint(context.Variables));

            var runScriptCommandBuilder = BuildKubernetesCalamariCommand(context, KnownCalamariCommands.RunScript)
                .WithVariable(Variables.KnownVariables.Action.Script.ScriptBodyBySyntax(ScriptSyntax.PowerShell), powershell)
                .WithVariable(Variables.KnownVariables.Action.Script.ScriptBodyBySyntax(ScriptSyntax.Bash), bash);

            return runScriptCommandBuilder;
        }

        /// <summary>
        /// Looks up an embedded resource named after the runtime type's namespace plus ".Scripts."
        /// and the file name, for example
        /// "Octopus.Kubernetes.ActionHandler.Scripts.KubernetesHealthCheck.ps1". A missing resource
        /// throws, and the reader disposes the stream after the script is read in full.
        /// </summary>
        string ReadScriptResource(string fileName)
        {
            var type = GetType();
            var resourceName = type.Namespace + ".Scripts." + fileName;
            var stream = type.Assembly.GetManifestResourceStream(resourceName);
            if (stream == null)
                throw new InvalidOperationException($"The script resource {resourceName} does not exist.");

            using var reader = new StreamReader(stream);
            return reader.ReadToEnd();
        }
    }
}
