/*
 * Registers the StatefulSet checks for a deploy-containers action on a FluentValidation validator.
 * Every rule rebuilds the stateful set from the context's Properties through BuildStatefulSet and
 * passes it to one of the static predicates below. Each rule attaches its message to an action
 * property key through OverridePropertyName, so errors are reported against that setting rather
 * than against the built object. The predicates that inspect persistent volume claims share
 * AllClaims, which applies one check to every claim template. The last rule is registered inside
 * When, so it runs only while the service feature is off.
 */
using System;
using System.Linq;
using FluentValidation;
using Octopus.Kubernetes.Resources.Deployment;
using Octopus.Server.Extensibility.Sashimi.Server.Contracts.ActionHandlers.Validation;

namespace Octopus.Kubernetes.Validation;

    partial class KubernetesDeployContainersActionValidator
    {
        /// <summary>
        /// Appends rules to the validator passed in; the rules run later, when that validator
        /// validates a context.
        /// </summary>
        static void AddStatefulSetRules(AbstractValidator<DeploymentActionValidationContext> validator)
        {
            // BuildStatefulSet is called separately inside each rule, so the stateful set is
            // rebuilt once per rule on every validation run.
            validator.RuleFor(ctx => BuildStatefulSet(ctx.Properties))
                .Must(HasValidReplicas)
                .WithMessage("The replica count must be a whole number.")
                .OverridePropertyName("Octopus.Action.KubernetesContainers.Replicas");

            validator.RuleFor(ctx => BuildStatefulSet(ctx.Properties))
                .Must(HasValidPodManagementPolicy)
                .WithMessage("The pod management policy can only be set to OrderedReady or Parallel.")
                .OverridePropertyName("Octopus.Action.KubernetesContainers.PodManagementPolicy");

            validator.RuleFor(ctx => BuildStatefulSet(ctx.Properties))
                .Must(HasValidServiceType)
                .WithMessage("The service type can only be None, External or Managed.")
                .OverridePropertyName("Octopus.Action.KubernetesContainers.ServiceNameType");

            validator.RuleFor(ctx => BuildStatefulSet(ctx.Properties))
                .Must(HasValidServiceName)
                .WithMessage("The service name must be a valid Kubernetes resource name.")
                .OverridePropertyName("Octopus.Action.KubernetesContainers.StatefulSetServiceName");

            validator.RuleFor(ctx => BuildStatefulSet(ctx.Properties))
                .Must(HasValidPartition)
                .WithMessage("The rolling update partition must be a number.")
                .OverridePropertyName("Octopus.Action.KubernetesContainers.Partition");

            // Requests and limits are validated independently, and a claim without requests passes
            // here; HasStorageRequestOrLimit is what demands that at least one of the two be
            // present.
            validator.RuleFor(ctx => BuildStatefulSet(ctx.Properties))
                .Must(HasValidStorageRequests)
                .WithMessage("All persistent volume claim storage resource requests must contain a variable or match he regular expression '^([+-]?[0-9.]+)([eEinumkKMGTP]*[-+]?[0-9]*)$' e.g. 200m, 0.1.")
                .OverridePropertyName("Octopus.Action.KubernetesContainers.PersistentVolumeClaims");

            validator.RuleFor(ctx => BuildStatefulSet(ctx.Properties))
                .Must(HasValidStorageLimits)
                .WithMessage("All persistent volume claim storage resource limits must contain a variable or match he regular expression '^([+-]?[0-9.]+)([eEinumkKMGTP]*[-+]?[0-9]*)$' e.g. 200m, 0.1.")
                .OverridePropertyName("Octopus.Action.KubernetesContainers.PersistentVolumeClaims");

            // For example, a claim with Requests.Storage "1Gi" and no Limits passes, because the
            // first IsNullOrWhiteSpace check is false; a claim where both values are blank or
            // whitespace fails.
            validator.RuleFor(ctx => BuildStatefulSet(ctx.Properties))
                .Must(HasStorageRequestOrLimit)
                .WithMessage("All persistent volume claims must have at least a storage resource request or limit")
                .OverridePropertyName("Octopus.Action.KubernetesContainers.PersistentVolumeClaims");

            // Unlike most claim checks, a claim whose Spec is null fails this rule, because the
            // predicate falls back to false.
            validator.RuleFor(ctx => BuildStatefulSet(ctx.Properties))
                .Must(HasValidAccessModes)
                .WithMessage("All persistent volume claims must define at least one access mode of ReadOnlyMany, ReadWriteMany, or ReadWriteOnce")
                .OverridePropertyName("Octopus.Action.KubernetesContainers.PersistentVolumeClaims");

            validator.RuleFor(ctx => BuildStatefulSet(ctx.Properties))
                .Must(HasValidVolumeModes)
                .WithMessage("All persistent volume claims volume modes must be set to Block or Filesystem")
                .OverridePropertyName("Octopus.Action.KubernetesContainers.PersistentVolumeClaims");

            // A claim whose Metadata is null fails, because the name predicate falls back to
            // false.
            validator.RuleFor(ctx => BuildStatefulSet(ctx.Properties))
                .Must(HasValidClaimNames)
                .WithMessage("All persistent volume claims must have a valid name")
                .OverridePropertyName("Octopus.Action.KubernetesContainers.PersistentVolumeClaims");

            validator.RuleFor(ctx => BuildStatefulSet(ctx.Properties))
                .Must(HasValidStorageClassNames)
                .WithMessage("All persistent volume claims storage class names must be a DNS-1123 subdomain")
                .OverridePropertyName("Octopus.Action.KubernetesContainers.PersistentVolumeClaims");

                // The rule inside this block is evaluated only when RequiresServiceFeature returns
                // true, that is, when ServiceFeatureEnabled reports the feature as off.
                validator.When(RequiresServiceFeature, () =>
                {
                    // Fails only when the spec's ServiceType is exactly "Managed". A null stateful
                    // set or spec yields null, which differs from "Managed" and so passes.
                    validator.RuleFor(ctx => BuildStatefulSet(ctx.Properties))
                        .Must(a => a?.Spec?.ServiceType != "Managed")
                        .WithMessage("The service feature must be defined in order to use the managed service type.")
                        .OverridePropertyName("Octopus.Action.KubernetesContainers.ServiceType");
                });
        }
        // The predicates of the rules above. A missing stateful set, spec or claim list passes, so
        // only values that are present can fail.
        static bool HasValidReplicas(StatefulSet statefulSet) => statefulSet?.Spec?.ReplicasValid ?? true;
        static bool HasValidPodManagementPolicy(StatefulSet statefulSet) => statefulSet?.Spec?.PodManagementPolicyValid ?? true;
        static bool HasValidServiceType(StatefulSet statefulSet) => statefulSet?.Spec?.ServiceTypeValid ?? true;
        static bool HasValidServiceName(StatefulSet statefulSet) => statefulSet?.Spec?.ServiceNameValid ?? true;
        /// <summary>
        /// The partition check reads through UpdateStrategy, so a spec without an update strategy
        /// passes.
        /// </summary>
        static bool HasValidPartition(StatefulSet statefulSet) => statefulSet?.Spec?.UpdateStrategy?.RollingUpdateValid ?? true;
        static bool HasValidStorageRequests(StatefulSet statefulSet) => AllClaims(statefulSet, c => c.Spec?.Resources?.Requests?.StorageValid ?? true);
        static bool HasValidStorageLimits(StatefulSet statefulSet) => AllClaims(statefulSet, c => c.Spec?.Resources?.Limits?.StorageValid ?? true);
        /// <summary>
        /// Blank and whitespace-only storage values count as absent on both sides.
        /// </summary>
        static bool HasStorageRequestOrLimit(StatefulSet statefulSet) => AllClaims(statefulSet, c => !string.IsNullOrWhiteSpace(c.Spec?.Resources?.Requests?.Storage) || !string.IsNullOrWhiteSpace(c.Spec?.Resources?.Limits?.Storage));
        /// <summary>
        /// Within a present claim list, a claim missing its Spec counts as invalid here, while the
        /// other Spec-based checks treat it as valid.
        /// </summary>
        static bool HasValidAccessModes(StatefulSet statefulSet) => AllClaims(statefulSet, c => c.Spec?.AccessModesValid ?? false);
        static bool HasValidVolumeModes(StatefulSet statefulSet) => AllClaims(statefulSet, c => c.Spec?.VolumeModeValid ?? true);
        static bool HasValidClaimNames(StatefulSet statefulSet) => AllClaims(statefulSet, c => c.Metadata?.NameValid ?? false);
        static bool HasValidStorageClassNames(StatefulSet statefulSet) => AllClaims(statefulSet, c => c.Spec?.StorageClassNameValid ?? true);
        /// <summary>
        /// Enumerable.All stops at the first claim that fails and returns true for an empty
        /// template list, so an empty list passes every claim rule, including the access-mode and
        /// name rules.
        /// </summary>
        static bool AllClaims(StatefulSet statefulSet, Func<PersistentVolumeClaim, bool> valid) => statefulSet?.Spec?.VolumeClaimTemplates?.All(valid) ?? true;

        /// <summary>The managed service type needs the service feature, so its rule applies while that feature is off.</summary>
        static bool RequiresServiceFeature(DeploymentActionValidationContext ctx) => !ServiceFeatureEnabled(ctx);
    }
