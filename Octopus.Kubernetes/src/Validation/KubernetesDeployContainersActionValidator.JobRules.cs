/*
 * Registers rules on a deployment action validator that check a job built from the action's
 * properties. Each rule calls BuildJob again and attaches its failure to one action property name,
 * so the message appears against that field.
 */
using System;
using FluentValidation;
using Octopus.Kubernetes.Resources.Deployment;
using Octopus.Server.Extensibility.Sashimi.Server.Contracts;
using Octopus.Server.Extensibility.Sashimi.Server.Contracts.ActionHandlers.Validation;
using YamlDotNet.Core;
using YamlDotNet.Serialization;

namespace Octopus.Kubernetes.Validation
{
    partial class KubernetesDeployContainersActionValidator : KubernetesDeploymentActionValidator
    {
        /// <summary>
        /// Adds the job checks to the given validator.
        /// </summary>
        static void AddJobRules(AbstractValidator<DeploymentActionValidationContext> validator)
        {

             // Fails only when BuildJob returns null, and the error is reported against the
             // resource type property rather than a job field.
             validator.RuleFor(ctx=>BuildJob(ctx.Properties))
                .Must(a=>a is not null)
                .OverridePropertyName("Octopus.Action.KubernetesContainers.DeploymentResourceType")
                .WithMessage("The job must not be empty.");
             
            // The ?? true makes this rule and the ones after it pass when the job or its spec is
            // null, so an absent job produces only the single error above instead of six.
            validator.RuleFor(ctx=>BuildJob(ctx.Properties))
                .Must(a=>a?.Spec?.CompletionsValid ?? true)
                .OverridePropertyName("Octopus.Action.KubernetesContainers.Completions")
                .WithMessage("The completions value must be a whole number.");
            
            // Validity comes from the spec's own flag, so what counts as a whole number is decided
            // there, not here.
            validator.RuleFor(ctx=>BuildJob(ctx.Properties))
                .Must(a=>a?.Spec?.BackoffLimitValid ?? true)
                .OverridePropertyName("Octopus.Action.KubernetesContainers.BackoffLimit")
                .WithMessage("The backoff limit value must be a whole number.");
            
            validator.RuleFor(ctx=>BuildJob(ctx.Properties))
                .Must(a=>a?.Spec?.ParallelismValid ?? true)
                .OverridePropertyName("Octopus.Action.KubernetesContainers.Parallelism")
                .WithMessage("The parallelism value must be a whole number.");
            
            validator.RuleFor(ctx=>BuildJob(ctx.Properties))
                .Must(a=>a?.Spec?.ActiveDeadlineSecondsValid ?? true)
                .OverridePropertyName("Octopus.Action.KubernetesContainers.ActiveDeadlineSeconds")
                .WithMessage("The active deadline seconds value must be a whole number.");
            
            // Each rule is separate, so several field errors can be reported at once for one job.
            validator.RuleFor(ctx=>BuildJob(ctx.Properties))
                .Must(a=>a?.Spec?.TtlSecondsAfterFinishedValid ?? true)
                .OverridePropertyName("Octopus.Action.KubernetesContainers.TtlSecondsAfterFinished")
                .WithMessage("The TTL seconds after finished value must be a whole number.");
        }
    }
}
