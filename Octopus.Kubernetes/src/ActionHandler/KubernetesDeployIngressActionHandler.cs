/*
 * Turns the ingress settings stored on a step into a script-running Calamari command for a
 * Kubernetes target. GetCommand checks the target type and builds an Ingress model from the step
 * variables, the project, environment and tenant ids, and the labels. It then builds one TLS
 * secret for each distinct certificate variable that the ingress names. GetCalamariCommand
 * attaches the shared deployment scripts for PowerShell and Bash and turns on file substitution
 * for .yml files. It writes the serialized ingress as a data file when one was built and hands the
 * secrets to BuildFeedSecretsFile.
 */
using System.Collections.Generic;
using System.Linq;
using Octopus.Extensibility.Actions;
using Octopus.Kubernetes.Resources.Ingress;
using Octopus.Server.Extensibility.HostServices.Diagnostics;
using Octopus.Server.Extensibility.HostServices.Model;
using Octopus.Server.Extensibility.Sashimi.Server.Contracts.ActionHandlers;
using Octopus.Server.Extensibility.Sashimi.Server.Contracts.CommandBuilders;
using Octopus.Server.Extensibility.Sashimi.Server.Contracts.Variables;
using Octopus.Server.MessageContracts.Features.DeploymentEnvironments;
using Octopus.Server.MessageContracts.Features.Projects;
using Octopus.Server.MessageContracts.Features.Tenants;
using Octopus.Variables;

namespace Octopus.Kubernetes.ActionHandler
{
    internal class KubernetesDeployIngressActionHandler : KubernetesBaseActionHandler, IActionHandler
    {
        public override string Id => "Octopus.KubernetesDeployIngress";
        public string Name => "Configure and apply a Kubernetes Ingress";
        public string? Description => null;
        public string? Keywords => "k8s,kubernetes";
        public bool ShowInStepTemplatePickerUI => true;
        public bool WhenInAChildStepRunInTheContextOfTheTargetMachine => true;
        public bool CanRunOnDeploymentTarget => true;
        public bool DeploymentTargetsDeterminesExecutionLocation => true;
        public ActionHandlerCategory[] Categories => [ActionHandlerCategory.BuiltInStep, KubernetesConstants.KubernetesActionHandlerCategory];

        public IEnumerable<string> Features => new[]
        {
            "Use the Octopus UI to configure a Kubernetes Ingress",
            "No YAML files required"
        };

        /// <summary>
        /// Keeps the TLS entries whose certificate variable name is not blank, removes duplicate
        /// names, and maps each remaining name to a TLS certificate secret built from the context
        /// variables. A null ingress, a null TLS list or no usable names gives an empty sequence.
        /// For example, entries naming "Cert", "Cert" and a blank give exactly one secret, for
        /// "Cert". Only the names are materialised here; the secrets themselves are built when the
        /// result is enumerated.
        /// </summary>
        public static IEnumerable<Resources.Secret> BuildIngressTlsCertificateSecrets(IActionHandlerContext context, Ingress? ingress)
        {
            return ingress?.TlsCertificates?
                       .Where(tls => !string.IsNullOrWhiteSpace(tls.CertificateVariableName))
                       .Select(tls => tls.CertificateVariableName!)
                       .Distinct()
                       .ToList()
                       is { Count: > 0 } certificateNames
                ? certificateNames.Select(certificateVariableName => Resources.Secret.BuildTlsCertificateSecret(certificateVariableName, context.Variables))
                : Enumerable.Empty<Resources.Secret>();
        }

        public IActionHandlerCommand GetCommand(IActionHandlerContext context, ITaskLog taskLog)
        {
            // The target type is checked before any variable is read, so an unsuitable target
            // fails before the ingress is built.
            EnsureValidKubernetesDeploymentTargetType(context);

            var ingress = Resources.Ingress.Ingress.BuildIngress(
                context.Variables.Get("Octopus.Action.KubernetesContainers.IngressName"),
                context.Variables.Get("Octopus.Action.KubernetesContainers.IngressClassName"),
                context.Variables.Get("Octopus.Action.KubernetesContainers.IngressAnnotations"),
                context.Variables.Get("Octopus.Action.KubernetesContainers.IngressRules"),
                context.Variables.Get("Octopus.Action.KubernetesContainers.IngressTlsCertificates"),
                context.Variables.GetOrThrow(Variables.KnownVariables.Project.Id).ToProjectId(),
                context.Variables.GetOrThrow(Variables.KnownVariables.Environment.Id).ToDeploymentEnvironmentId(),
                context.Variables.Get(Variables.KnownVariables.Deployment.Tenant.Id).ToTenantId(),
                context.Variables.Get("Octopus.Action.KubernetesContainers.DefaultRulePort"),
                context.Variables.Get("Octopus.Action.KubernetesContainers.DefaultRuleServiceName"),
                GetLabels(context));

            var ingressTlsCertificateSecrets = BuildIngressTlsCertificateSecrets(context, ingress);

            // ToList enumerates the deferred secret sequence once, so each secret is built a
            // single time before it reaches the command.
            return GetCalamariCommand(context, ingress, ingressTlsCertificateSecrets.ToList());
        }

        /// <summary>
        /// Assembles the run-script command from the base builder; a null ingress produces no data
        /// file, and the secrets collection goes straight to BuildFeedSecretsFile.
        /// </summary>
        IActionHandlerCommand GetCalamariCommand(IActionHandlerContext context, Resources.Ingress.Ingress? ingress, ICollection<Resources.Secret>? secrets)
        {
            var commandBuilder = BuildKubernetesCalamariCommand(context, KnownCalamariCommands.RunScript)
                .WithVariable(Variables.KnownVariables.Action.Script.ScriptBodyBySyntax(ScriptSyntax.PowerShell), LoadScript("KubernetesDeployment.ps1"))
                .WithVariable(Variables.KnownVariables.Action.Script.ScriptBodyBySyntax(ScriptSyntax.Bash), LoadScript("KubernetesDeployment.sh"))
                .WithVariable(Variables.KnownVariables.Action.EnabledFeatures,
                              string.Join(",",
                                          context.Variables
                                                 .GetStrings(Variables.KnownVariables.Action.EnabledFeatures)
                                                 .Concat(new[]
                                                 {
                                                     "Octopus.Features.SubstituteInFiles"
                                                 })))
                .WithVariable(Variables.KnownVariables.Action.SubstituteInFiles.Targets, "**/*.yml");

            if (ingress != null)
                commandBuilder.WithDataFileNoBom(GenerateSerializer(false).Serialize(ingress), IngressFileName);

            BuildFeedSecretsFile(secrets, commandBuilder);

            return commandBuilder;
        }
    }
}
