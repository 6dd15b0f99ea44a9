/*
 * Registers FluentValidation rules that check the ingress built from a deployment action's
 * properties, and applies them only to actions of the ingress type. Each rule rebuilds the ingress
 * through BuildIngress, tests one validity flag on its metadata, default backend or host rules,
 * and reports a failure under the property name of the matching field. A missing ingress fails
 * only the name check and the final rules-or-default check, because every other check passes on
 * null.
 */
using System.Linq;
using FluentValidation;
using Octopus.Kubernetes.Resources.Ingress;
using Octopus.Server.Extensibility.Sashimi.Server.Contracts.ActionHandlers.Validation;

namespace Octopus.Kubernetes.Validation;

internal class KubernetesDeployIngressActionValidator : KubernetesDeploymentActionValidator
{
    /// <summary>
    /// Adds the rules to the caller's validator instead of returning a new one. Wrapping every rule
    /// in When keeps the rules inactive for actions of any other type.
    /// </summary>
    public override void AddDeploymentValidationRule(AbstractValidator<DeploymentActionValidationContext> validator)
    {
        validator.When(
            ctx => ctx.ActionType == "Octopus.KubernetesDeployIngress",
            () =>
            {
                // Each RuleFor calls BuildIngress again, so the ingress is built twelve times per
                // validation. A null result fails here because the name is required.
                validator.RuleFor(ctx => BuildIngress(ctx.Properties))
                    .Must(a => a != null && (a.Metadata?.NameValid ?? false))
                    .OverridePropertyName("Octopus.Action.KubernetesContainers.IngressName")
                    .WithMessage(
                        "The ingress resource name must consist of lower case alphanumeric characters, '-' or '.', and must start and end with an alphanumeric character.");

                // Labels pass when the ingress or its metadata is missing, which leaves that case
                // to the name rule.
                validator.RuleFor(ctx => BuildIngress(ctx.Properties))
                    .Must(a => a?.Metadata?.LabelsValid ?? true)
                    .OverridePropertyName("Octopus.Action.KubernetesContainers.DeploymentLabels")
                    .WithMessage(
                        "Ingress label names must consist of alphanumeric characters, '-', '_' or '.', and must start and end with an alphanumeric character, and values must be no more than 63 characters." +
                        "If an optional prefix is specified, it must be a DNS subdomain: a series of DNS labels separated by dots (.), not longer than 253 characters in total, followed by a slash (/)");

                // Annotations also pass on a missing ingress or missing metadata, for the same
                // reason as the label check.
                validator.RuleFor(ctx => BuildIngress(ctx.Properties))
                    .Must(a => a?.Metadata?.AnnotationsValid ?? true)
                    .OverridePropertyName("Octopus.Action.KubernetesContainers.IngressAnnotations")
                    .WithMessage(
                        "Ingress annotation names must consist of alphanumeric characters, '-', '_' or '.', and must start and end with an alphanumeric character");

                // The default backend is optional, so a null backend passes both its service name
                // check and its port check.
                validator.RuleFor(ctx => BuildIngress(ctx.Properties))
                    .Must(a => a?.Spec?.DefaultBackend?.ServiceNameValid ?? true)
                    .OverridePropertyName("Octopus.Action.KubernetesContainers.DefaultRuleServiceName")
                    .WithMessage(
                        "The ingress default service name must consist of lower case alphanumeric characters, '-' or '.', and must start and end with an alphanumeric character.");

                validator.RuleFor(ctx => BuildIngress(ctx.Properties))
                    .Must(a => a?.Spec?.DefaultBackend?.ServicePortValid ?? true)
                    .OverridePropertyName("Octopus.Action.KubernetesContainers.DefaultRulePort")
                    .WithMessage(
                        "The ingress default service port must be an integer between 1 and 65535, or a port name.");

                // The path checks pass a null rule, a null Http or a null Paths list. All on an
                // empty list is true, so a rule with no paths passes here and is caught only by
                // the path-count check. The rule-level checks all report under the same
                // IngressRules key, so several messages can gather on that one field.
                validator.RuleFor(ctx => BuildIngress(ctx.Properties))
                    .Must(a => a?.Spec?.Rules?.All(r => r?.Http?.Paths?.All(p => p.PathValid) ?? true) ?? true)
                    .OverridePropertyName("Octopus.Action.KubernetesContainers.IngressRules")
                    .WithMessage("The ingress paths must be empty, or start with a '/'.");

                validator.RuleFor(ctx => BuildIngress(ctx.Properties))
                    .Must(a => a?.Spec?.Rules?.All(r => r?.Http?.Paths?.All(p => p.Backend.ServicePortValid) ?? true) ?? true)
                    .OverridePropertyName("Octopus.Action.KubernetesContainers.IngressRules")
                    .WithMessage(
                        "The ingress service ports must all be an integer between 1 and 65535, or a port name.");

                validator.RuleFor(ctx => BuildIngress(ctx.Properties))
                    .Must(a => a?.Spec?.Rules?.All(r => r?.Http?.Paths?.All(p => p.Backend.ServiceNameValid) ?? true) ?? true)
                    .OverridePropertyName("Octopus.Action.KubernetesContainers.IngressRules")
                    .WithMessage(
                        "The ingress service name must consist of lower case alphanumeric characters, '-' or '.', and must start and end with an alphanumeric character.");

                // The host is checked for each rule without looking at Http, so a rule with a
                // valid host but no paths still passes this check.
                validator.RuleFor(ctx => BuildIngress(ctx.Properties))
                    .Must(a => a?.Spec?.Rules?.All(r => r?.HostValid ?? true) ?? true)
                    .OverridePropertyName("Octopus.Action.KubernetesContainers.IngressRules")
                    .WithMessage(
                        "The ingress host must be empty, or a wildcard DNS-1123 sub-domain that starts with '*.', followed by a valid DNS sub-domain, which must consist of lower case alphanumeric characters, '-' or '.' and end with an alphanumeric character(e.g. '*.example.com'), or a a DNS-1123 sub-domain must consist of lower case alphanumeric characters, '-' or '.', and must start and end with an alphanumeric character. (e.g. example.com)");

                validator.RuleFor(ctx => BuildIngress(ctx.Properties))
                    .Must(a => a?.Spec?.Rules?.All(r => r?.Http?.Paths?.All(p => p.PathTypeValid) ?? true) ?? true)
                    .OverridePropertyName("Octopus.Action.KubernetesContainers.IngressRules")
                    .WithMessage("The ingress path type must be a variable or one of " + string.Join(", ", new[] { "Exact", "ImplementationSpecific", "Prefix" }) + ".");

                // Unlike the checks above, a null Http or null Paths fails here. For example,
                // Rules holding one rule whose Paths is empty gives Any() false, so this check
                // fails while the other path checks pass. A null entry in Rules also fails,
                // because r?.Http is null.
                validator.RuleFor(ctx => BuildIngress(ctx.Properties))
                    .Must(a => a?.Spec?.Rules?.All(r => r?.Http?.Paths?.Any() ?? false) ?? true)
                    .OverridePropertyName("Octopus.Action.KubernetesContainers.IngressRules")
                    .WithMessage("The ingress host rules must define at least one path.");

                // Only nullness is tested, so an empty Rules list counts as defined and passes
                // even with no default backend.
                validator.RuleFor(ctx => BuildIngress(ctx.Properties))
                    .Must(a => a?.Spec?.Rules != null || a?.Spec?.DefaultBackend != null)
                    .OverridePropertyName("Octopus.Action.KubernetesContainers.IngressRules")
                    .WithMessage("Either the default ingress rule must be defined, host rules must be defined, or both.");
            });
    }
}
