/*
 * Registers the service checks for the containers deployment action: each rule rebuilds the
 * service from the action properties with BuildService and reports failures under the named
 * service property key, so messages attach to that field.
 */
using System.Linq;
using Octopus.Server.Extensibility.Sashimi.Server.Contracts.ActionHandlers.Validation;
using FluentValidation;

namespace Octopus.Kubernetes.Validation
{
    partial class KubernetesDeployContainersActionValidator : KubernetesDeploymentActionValidator
    {
        static void AddServiceRules(AbstractValidator<DeploymentActionValidationContext> validator)
        {
            // A missing service or missing metadata counts as invalid because the null-conditional
            // chain falls back to false.
            validator.RuleFor(ctx => BuildService(ctx.Properties)).Must(a => a?.Metadata?.NameValid ?? false).OverridePropertyName("Octopus.Action.KubernetesContainers.ServiceName").WithMessage("The service resource name must consist of lower case alphanumeric characters, '-' or '.', and must start and end with an alphanumeric character.");

            // If Ports is null the lifted comparison null > 0 is false, so the rule fails; only
            // this rule rejects an empty port list.
            validator.RuleFor(ctx => BuildService(ctx.Properties)).Must(a => a?.Spec?.Ports?.Count() > 0).OverridePropertyName("Octopus.Action.KubernetesContainers.ServicePorts").WithMessage("There must be at least one service port exposed.");
            // All returns true for zero ports, so this and the later rules pass on an empty list.
            validator.RuleFor(ctx => BuildService(ctx.Properties)).Must(a => a?.Spec?.Ports?.All(p => p.PortValid && p.NodePortValid && p.TargetPortValid) ?? false).OverridePropertyName("Octopus.Action.KubernetesContainers.ServicePorts").WithMessage("The service ports must all be numbers between 1 and 65535.");
            validator.RuleFor(ctx => BuildService(ctx.Properties)).Must(a => a?.Spec?.Ports?.All(p => p.NameValid) ?? false).OverridePropertyName("Octopus.Action.KubernetesContainers.ServicePorts").WithMessage("The service ports must have names that consist of lower case alphanumeric characters or '-', and must start and end with an alphanumeric character.");
            // A port with a bad node port fails both this rule and the combined one above, so two
            // messages are reported for it.
            validator.RuleFor(ctx => BuildService(ctx.Properties)).Must(a => a?.Spec?.Ports?.All(p => p.NodePortValid) ?? false).OverridePropertyName("Octopus.Action.KubernetesContainers.ServicePorts").WithMessage("The service node ports must all be numbers between 1 and 65535.");
            validator.RuleFor(ctx => BuildService(ctx.Properties)).Must(a => a?.Spec?.Ports?.All(p => p.TargetPortValid) ?? false).OverridePropertyName("Octopus.Action.KubernetesContainers.ServicePorts").WithMessage("The service target ports must all be numbers between 1 and 65535, or a port name.");
        }
    }
}
