/*
 * Validation rules for the Kubernetes deploy-containers step, registered as groups by the
 * constructor. Each group is wrapped in a FluentValidation When, so its rules run only when its
 * predicate holds for the validation context. Every rule selector rebuilds its resource from
 * ctx.Properties through a Build helper, so rules share no state and each one sees the same input.
 * Most rules fall back to true when a part of the resource is absent, so only values that are
 * present can fail. Name checks fall back to false, so a missing name is reported.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FluentValidation;
using Octopus.Kubernetes.Resources;
using Octopus.Kubernetes.Resources.CustomResource;
using Octopus.Kubernetes.Resources.Deployment;
using Octopus.Kubernetes.Resources.Ingress;
using Octopus.Kubernetes.Resources.Secret;
using Octopus.Kubernetes.Resources.Service;
using Octopus.Kubernetes.Yaml;
using Octopus.Server.Extensibility.Extensions.Infrastructure;
using Octopus.Server.Extensibility.Sashimi.Server.Contracts.ActionHandlers.Validation;

namespace Octopus.Kubernetes.Validation
{
    internal partial class KubernetesDeployContainersActionValidator : KubernetesDeploymentActionValidator
    {
        /// <summary>
        /// Registration happens once, when the validator is constructed. The predicates are
        /// lambdas, so they are evaluated again against each context at validation time, not at
        /// construction.
        /// </summary>
        public KubernetesDeployContainersActionValidator()
        {
            // The wait-mode check depends only on the status-check setting, not on
            // KubernetesSupported. It can therefore run even when the other groups are off.
            When(ctx => StatusCheckEnabled(ctx.Properties), ValidateStatusCheck);
            // These four groups share the same KubernetesSupported gate but are registered
            // separately. If KubernetesSupported is false, none of them runs; only the status
            // check can still run.
            When(ctx => KubernetesSupported(ctx.Properties), ValidateCommon);
            // ValidateCommon above and ValidateDeployment here both call BuildDeployment whatever
            // DeploymentResourceType holds. A step configured as a StatefulSet or Job is therefore
            // also read as a Deployment for these checks.
            When(ctx => KubernetesSupported(ctx.Properties), ValidateDeployment);
            When(ctx => KubernetesSupported(ctx.Properties), ValidateAutoscaler);
            // The service group registered here treats a missing spec or port list as valid. That
            // differs from the service rules added through AddServiceRules, which fail on the same
            // absence.
            When(ctx => KubernetesSupported(ctx.Properties), ValidateService);
            // The secret and config map groups are registered only when their feature is enabled.
            // Ingress checks its own feature inside ValidateIngress.
            When(ctx => KubernetesSupported(ctx.Properties) && FeatureEnabled(ctx, SpecialVariables.Features.KubernetesSecret), ValidateSecret);
            When(ctx => KubernetesSupported(ctx.Properties) && FeatureEnabled(ctx, SpecialVariables.Features.KubernetesConfigMap), ValidateConfigMap);
            // Unlike the secret and config map groups, ingress has no feature test in this outer
            // condition. ValidateIngress applies the KubernetesIngress feature test in its own
            // When.
            When(ctx => KubernetesSupported(ctx.Properties), ValidateIngress);
            // The custom resource feature is tested here and again inside ValidateCustomResource's
            // rule condition. Removing one of the two tests still leaves the rule gated.
            When(ctx => KubernetesSupported(ctx.Properties) && FeatureEnabled(ctx, "Octopus.Features.KubernetesCustomResource"), ValidateCustomResource);
        }

        /// <summary>
        /// Builds the custom resources and checks that each has the basic identifying fields. The
        /// single error is reported under the YAML property key rather than per resource.
        /// </summary>
        private void ValidateCustomResource()
        {
            // This key is used three ways: to read the raw YAML for the condition, to skip empty
            // or '#{'-containing input, and as the reported property name.
            const string key = "Octopus.Action.KubernetesContainers.CustomResourceYaml";
            // ApplyConditionTo.AllValidators makes the When below gate the Must as well, so
            // BuildCustomResource is never checked when it returns null. The condition and the
            // selector each call BuildCustomResource, so the YAML is built twice when the rule
            // runs.
            RuleFor(ctx => BuildCustomResource(ctx.Properties))
                .Must(IsAllCustomResourcesBasicFieldsPresent)
                .WithMessage("All custom resources must have a kind and metadata.name field.")
                .OverridePropertyName(key)
                .When(ctx => FeatureEnabled(ctx, "Octopus.Features.KubernetesCustomResource")
                             && ctx.Properties.TryGetValue(key, out var yaml)
                             && !string.IsNullOrEmpty(yaml)
                             && !yaml.Contains("#{")
                             && BuildCustomResource(ctx.Properties) != null,
                      ApplyConditionTo.AllValidators);

            // Example: a resource with kind "ConfigMap" and metadata {name: "a"} passes. If kind
            // is the number 5, the resource fails, because kind is not a string. If metadata has
            // no name key, it also fails.
            bool IsAllCustomResourcesBasicFieldsPresent(IEnumerable<IDictionary<object, object>> customResources)
            {
                // Each resource needs a non-blank string kind and a metadata dictionary holding a
                // non-blank string name. A metadata value of any other map type fails. An empty
                // resource sequence passes, because All is true for no elements.
                return customResources.All(r => r.TryGetValue("kind", out var kind) && kind is string && !string.IsNullOrWhiteSpace(kind.ToString())
                                                && r.TryGetValue("metadata", out var metadataValue) && metadataValue is Dictionary<object, object> metadata
                                                && metadata.TryGetValue("name", out var name) && name is string && !string.IsNullOrWhiteSpace(name.ToString()));
            }
        }

        /// <summary>
        /// Examples: "wait" and "WAIT" both fail, while "NoWait" and a missing key pass. The same
        /// key appears in both the message and the override, so the error attaches to that field.
        /// </summary>
        void ValidateStatusCheck()
        {
            // A missing or empty wait value passes. Only "Wait", compared case-insensitively, is
            // rejected.
            RuleFor(ctx => ctx.Properties.GetValueOrDefault("Octopus.Action.KubernetesContainers.DeploymentWait"))
                .Must(wait => string.IsNullOrEmpty(wait) || !wait.Equals("Wait", StringComparison.OrdinalIgnoreCase))
                .WithMessage("\"Octopus.Action.KubernetesContainers.DeploymentWait\" must not be \"Wait\" when Kubernetes object status check is enabled.")
                .OverridePropertyName("Octopus.Action.KubernetesContainers.DeploymentWait");
        }

        /// <summary>
        /// Each rule builds its own Deployment from the properties. The validity flags are read
        /// from the built spec, so whole-number parsing is decided by the Deployment builder, not
        /// here.
        /// </summary>
        void ValidateCommon()
        {
            // A null deployment or spec passes both of these checks. The rules only flag values
            // that are present but are not whole numbers.
            RuleFor(ctx => BuildDeployment(ctx.Properties))
                .Must(a => a?.Spec?.ReplicasValid ?? true)
                .WithMessage("The replica count must be a whole number.")
                .OverridePropertyName("Octopus.Action.KubernetesContainers.Replicas");

            // Example: ProgressDeadlineSeconds "10.5" makes the flag false, if the builder rejects
            // non-integers, and this message is reported under the ProgressDeadlineSeconds key.
            RuleFor(ctx => BuildDeployment(ctx.Properties))
                .Must(a => a?.Spec?.ProgressDeadlineSecondsValid ?? true)
                .WithMessage("The progression deadline must be a whole number.")
                .OverridePropertyName("Octopus.Action.KubernetesContainers.ProgressDeadlineSeconds");
        }

        /// <summary>
        /// All three rules sit under the ContainerResourceManagement feature test. When the feature
        /// is off, no CPU or container check runs even if limits are set.
        /// </summary>
        void ValidateDeployment()
        {
            // The nested When calls make sure BuildDeployment is non-null before the rule
            // selectors dereference Spec.Template.Spec.Containers. Spec and Template themselves
            // are not null-checked here.
            When(ctx => BuildDeployment(ctx.Properties) != null,
                 () => When(ctx => FeatureEnabled(ctx, SpecialVariables.Features.ContainerResourceManagement), () =>
                                                                                                                  {
                                                                                                                      // Must always passes, so every container in this
                                                                                                                      // filtered sequence produces exactly one error. The
                                                                                                                      // Where filter decides what is reported, and the
                                                                                                                      // predicate is only there to attach the message.
                                                                                                                      RuleForEach(ctx
                                                                                                                             => BuildDeployment(ctx.Properties).Spec.Template.Spec.Containers.Where(c => c.DeploymentConfigurationError))
                                                                                                                         .Must(container => true)
                                                                                                                         .WithMessage("Deployment configuration error - not a valid Kubernetes resource.")
                                                                                                                         .OverridePropertyName(KubernetesDeploymentProperties.ContainerResourceManagement);

                                                                                                                      // A null CpuCoreResourceRequestValid counts as
                                                                                                                      // valid. Only containers that explicitly report
                                                                                                                      // false are selected, and each selected container
                                                                                                                      // yields one error.
                                                                                                                      RuleForEach(ctx
                                                                                                                             => BuildDeployment(ctx.Properties).Spec.Template.Spec.Containers.Where(c => !(c.CpuCoreResourceRequestValid ?? true)))
                                                                                                                         .Must(container => true)
                                                                                                                         .WithMessage("Deployment would not be a valid Kubernetes resource. This usually happens when a CPU limit is set and not a CPU resource request.")
                                                                                                                         .OverridePropertyName(KubernetesDeploymentProperties.ContainerResourceManagement);

                                                                                                                      // This passes when the CPU limit is empty, or when
                                                                                                                      // any request value is present, including an empty
                                                                                                                      // string, because only null fails. The error is
                                                                                                                      // reported against the request property because that
                                                                                                                      // is the field the user has to fill in.
                                                                                                                      RuleFor(ctx => ctx.Properties.GetValueOrDefault(KubernetesDeploymentProperties.ContainerResourceResourceLimitCpu))
                                                                                                                         .Must((ctx, c) => ctx.Properties.GetValueOrDefault(KubernetesDeploymentProperties.ContainerResourceResourceRequestCpu) != null ||
                                                                                                                                    string.IsNullOrEmpty(c))
                                                                                                                         .WithMessage($"\"{KubernetesDeploymentProperties.ContainerResourceResourceRequestCpu}\" is mandatory when \"Octopus.Action.KubernetesContainers.ResourceLimits.Cpu\" is specified in properties.")
                                                                                                                         .OverridePropertyName(KubernetesDeploymentProperties.ContainerResourceResourceRequestCpu);
                                                                                                                  }));
        }


        /// <summary>
        /// These two rules set no OverridePropertyName, unlike the replica rule in ValidateCommon,
        /// so their errors carry only the message text.
        /// </summary>
        void ValidateAutoscaler()
        {
            // A null autoscaler skips both checks. Inside this block, a null spec still counts as
            // valid.
            When(ctx => BuildAutoscaler(ctx.Properties) != null, () =>
            {                    
                RuleFor(ctx => BuildAutoscaler(ctx.Properties))
                    .Must(a => a?.Spec?.MinReplicasValid ?? true)
                    .WithMessage("Autoscaler: Minimum replica count must be a whole number.");

                // Minimum and maximum are checked independently. No rule here compares one against
                // the other.
                RuleFor(ctx => BuildAutoscaler(ctx.Properties))
                    .Must(a => a?.Spec?.MaxReplicasValid ?? true)
                    .WithMessage("Autoscaler: Maximum replica count must be a whole number.");
            });
        }

        /// <summary>
        /// A missing service skips the whole group, and within it a missing spec or port list
        /// passes.
        /// </summary>
        void ValidateService()
        {
            When(ctx => BuildService(ctx.Properties) != null, () =>
            {
                // Example: ports with target ports "8080" and "http" both pass only if
                // TargetPortValid accepts them. A single invalid port makes All return false, and
                // one message is reported for the whole list.
                RuleFor(ctx => BuildService(ctx.Properties))
                    .Must(a => a?.Spec?.Ports?.All(p => p.TargetPortValid) ?? true)
                    .WithMessage("Service: Target port must be a whole number.");
            });
        }

        /// <summary>
        /// Every ingress rule is reported with a message prefix and no property override.
        /// </summary>
        void ValidateIngress()
        {
            // The ingress must build to a non-null value and the feature must be enabled. Both
            // conditions are tested for each validation.
            When(ctx => BuildIngress(ctx.Properties) != null && FeatureEnabled(ctx, "Octopus.Features.KubernetesIngress"), () =>
            {
                // A missing name fails here, because the fallback is false. Most other ingress
                // checks fall back to true when their part is absent.
                RuleFor(ctx => BuildIngress(ctx.Properties))
                    .Must(a => a?.Metadata?.NameValid ?? false)
                    .WithMessage("Ingress: Ingress name must be a valid DNS name.");

                // Example: an annotation key with a leading space makes AnnotationsValid false.
                // Missing metadata passes here but fails the name rule above.
                RuleFor(ctx => BuildIngress(ctx.Properties))
                    .Must(a => a?.Metadata?.AnnotationsValid ?? true)
                    .WithMessage("Ingress: Annotations must not have whitespace as a prefix.");

                // A rule with no Http section passes this path check. The last rule in this group
                // reports it instead.
                RuleFor(ctx => BuildIngress(ctx.Properties))
                    .Must(a => a?.Spec?.Rules?.All(r => r?.Http?.Paths?.All(p => p.PathValid) ?? true) ?? true)
                    .WithMessage("Ingress: Path must begin with a '/'.");

                // This rule dereferences Backend on each path without a null-conditional operator,
                // unlike the surrounding chains.
                RuleFor(ctx => BuildIngress(ctx.Properties))
                    .Must(a => a?.Spec?.Rules?.All(r => r?.Http?.Paths?.All(p => p.Backend.ServicePortValid) ?? true) ?? true)
                    .WithMessage("Ingress: Invalid port number or name.");

                // Host validity is checked per rule. A null rule entry counts as valid.
                RuleFor(ctx => BuildIngress(ctx.Properties))
                    .Must(a => a?.Spec?.Rules?.All(r => r?.HostValid ?? true) ?? true)
                    .WithMessage("Ingress: Host must be a fully qualified domain name.");

                RuleFor(ctx => BuildIngress(ctx.Properties))
                    .Must(a => a?.Spec?.Rules?.All(r => r?.Http?.Paths?.All(p => p.PathTypeValid) ?? true) ?? true)
                    .WithMessage("Ingress: PathType must be either ImplementationSpecific, Exact or Prefix.");

                // Comparing a null count with 0 yields false, so a missing spec or rule list fails
                // this check. The three checks above pass in that case.
                RuleFor(ctx => BuildIngress(ctx.Properties))
                    .Must(a => a?.Spec?.Rules?.Count() > 0)
                    .WithMessage("Ingress: At least one rule/host must be specified.");
                // Example: a rule whose Http is null gives a null count and fails. An absent rule
                // list passes here and is reported by the previous rule.
                RuleFor(ctx => BuildIngress(ctx.Properties))
                    .Must(a => a?.Spec?.Rules?.All(r => r?.Http?.Paths?.Count() > 0) ?? true)
                    .WithMessage("Ingress: Each rule/host must have at least one path specified.");
            });
        }

        /// <summary>
        /// The secret builder reads the secret name, values and deployment labels from the
        /// properties. A missing values key becomes an empty dictionary.
        /// </summary>
        private void ValidateSecret()
        {
            // BuildSecret itself returns null unless the enabled-features list contains the secret
            // feature. This null check is therefore a second gate beside the feature test in the
            // constructor.
            When(ctx => BuildSecret(ctx.Properties) != null, () =>
            {
                // A built secret with no metadata or no valid name fails, because the fallback is
                // false.
                RuleFor(ctx => BuildSecret(ctx.Properties))
                    .Must(a => a?.Metadata?.NameValid ?? false)
                    .WithMessage("Secret: Secret name must be a valid DNS name.");

                // When the secret or DataValid is absent, the check passes. Only an explicit false
                // raises the message.
                RuleFor(ctx => BuildSecret(ctx.Properties))
                    .Must(a => a?.DataValid ?? true)
                    .WithMessage("Secret: Must specify either data with Base64 encoded values or stringData in plain text.");
            });
        }

        /// <summary>
        /// The name and annotation rules check the config map returned by BuildConfigMap, while the
        /// YAML rule reads a property string directly.
        /// </summary>
        void ValidateConfigMap()
        {
            // BuildConfigMap returns null unless the comma-split feature list contains the config
            // map feature, so this group can be skipped even when the constructor's feature test
            // passed.
            When(ctx => BuildConfigMap(ctx.Properties) != null, () =>            
            {
                // Same rule as for secrets: missing metadata or an invalid name fails.
                RuleFor(ctx => BuildConfigMap(ctx.Properties))
                    .Must(a => a?.Metadata?.NameValid ?? false)
                    .WithMessage("ConfigMap: ConfigMap name must be a valid DNS name.");
                // A leading-whitespace annotation key fails. Absent metadata passes.
                RuleFor(ctx => BuildConfigMap(ctx.Properties))
                    .Must(a => a?.Metadata?.AnnotationsValid ?? true)
                    .WithMessage("ConfigMap: Annotations must not have whitespace as a prefix.");
                // This key names ConfigMapData, whereas BuildConfigMap reads ConfigMapValues. The
                // YAML check therefore validates a different property from the one used to build
                // the config map.
                const string key = "Octopus.Action.KubernetesContainers.ConfigMapData";
                // The raw property string is passed to ValidYaml, including when it is null.
                RuleFor(ctx => ctx.Properties.GetValueOrDefault(key))
                    .Must(ValidYaml)
                    .WithMessage("Config map: Must be valid YAML.")
                    .OverridePropertyName(key);
            });
        }
    }
}
