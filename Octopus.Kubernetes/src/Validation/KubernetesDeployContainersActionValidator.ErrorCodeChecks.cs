/*
 * Checks a Kubernetes containers step's settings and records each problem through error(ctx, ...),
 * and Validate returns Success in every path. Checks run only when the resource status check is
 * turned on. The main resource type is then read from the properties, with Deployment as the
 * default. The built Deployment, Job or StatefulSet gets shared metadata and pod template checks
 * plus its own type checks. Next the Service is checked if its feature is enabled, and finally the
 * YAML is generated and checked. Each error message can have placeholders such as #{ScheduleKey}
 * replaced with the bad value.
 */
using System;
using System.Linq;
using Octopus.Extensibility.Extensions.Domain.Artifacts;
using Octopus.Extensibility.Extensions.Kubernetes.Features;
using Octopus.Extensibility.Extensions.Mappings.Variables;
using Octopus.Kubernetes.CommonSteps;
using Octopus.Kubernetes.Deployment.Conventions;
using Octopus.Kubernetes.Deployment.ResourceClassifiers;
using Octopus.Kubernetes.Internals;
using Octopus.Kubernetes.Resources;
using Octopus.Kubernetes.Resources.Deployment;
using YamlDotNet.RepresentationModel;
using YamlDotNet.Serialization;
using Octopus.Server.Extensibility.Sashimi.Server.Contracts.ActionHandlers.Validation;
using Octopus.Server.Extensibility.HostServices.Model;
using Octopus.Server.Extensibility.Results;

namespace Octopus.Kubernetes.Validation
{
    class KubernetesDeployContainersActionValidator : KubernetesDeploymentActionValidator
    {
        public override IResult Validate(DeploymentActionValidationContext ctx)
        {
            // Validation runs only when this property exists and equals "True" in any letter case.
            // A value of "true" proceeds, while "False" or a missing property returns at once with
            // no errors.
            if (!(ctx.Properties.TryGetValue("Octopus.Action.Kubernetes.ResourceStatusCheck", out var statusCheckRaw) && statusCheckRaw.Equals("True", StringComparison.OrdinalIgnoreCase)))
            {
                return Success();
            }

            // A missing resource type falls back to Deployment, so older steps without the
            // property are still checked.
            if (ctx.Properties.TryGetValue("Octopus.Action.KubernetesContainers.DeploymentResourceType", out var resourceType) == false)
                resourceType = "Deployment";

            // If the type is Deployment but BuildDeployment returns null, control reaches the else
            // branch. The Job and StatefulSet tests there also fail, so no resource checks run.
            if (resourceType.Equals("Deployment", StringComparison.OrdinalIgnoreCase) && BuildDeployment(ctx.Properties) is { } deployment)
            {
                ValidateDeployment(ctx, deployment);
            }
            else
            {
                if (resourceType.Equals("Job", StringComparison.OrdinalIgnoreCase))
                {
                    if (BuildJob(ctx.Properties) is { } job)
                        ValidateJob(ctx, job);
                }
                else if (resourceType.Equals("StatefulSet", StringComparison.OrdinalIgnoreCase))
                {
                    if (BuildStatefulSet(ctx.Properties) is { } statefulSet)
                        ValidateStatefulSet(ctx, statefulSet);
                }
            }

            // Service checks need both the feature flag and a service built from the properties.
            if (FeatureEnabled(ctx, "Octopus.Features.KubernetesService") && BuildService(ctx.Properties) is { } service)
                ValidateService(ctx, service);
            
            // Generating YAML needs a main resource, so this check is skipped when none can be
            // built.
            if (GetMainResource(ctx.Properties) != null)
                ValidateGeneratedYaml(ctx);

            return Success();
        }

        /// <summary>
        /// These checks are shared by Deployment, Job and StatefulSet. The name check uses != true,
        /// so a null resource or metadata reports an invalid name. The later checks use == false
        /// and are skipped when any part of the path is null.
        /// </summary>
        void ValidateCommonBase(DeploymentActionValidationContext ctx, ICommonBase<ICommonBaseSpec> resource)
        {
            if (resource?.Metadata?.NameValid != true)
                error(ctx, V1InvalidResourceName);

            if (resource?.Metadata?.LabelsValid == false)
                error(ctx, V1InvalidLabel);

            // The message shows the raw TerminationGracePeriodSeconds value that failed.
            if (resource?.Spec?.Template?.Spec?.TerminationGracePeriodSecondsValid == false)
                error(ctx, V1InvalidTerminationGracePeriodSeconds, value => value.Replace("#{TerminationGracePeriodSeconds}", resource.Spec.Template.Spec.TerminationGracePeriodSeconds));

            // Label keys starting with "Octopus." after trimming are rejected. Null keys are
            // ignored.
            if (resource?.Metadata?.Labels?.Any(l => l.Key?.Trim().StartsWith("Octopus.") == true) == true)
                error(ctx, V1InvalidLabelOctopusPrefix);

            // The message shows the weight of the first invalid rule. The cast assumes the
            // affinity object is an Affinity.
            if (resource?.Spec?.Template?.Spec?.Affinity?.NodeAffinity?.PreferredDuringSchedulingIgnoredDuringExecution?.All(r => r.WeightValid) == false)
                error(ctx, V1InvalidPreferredScheduleWeight, value => value.Replace("#{ScheduleWeight}", ((Affinity)resource.Spec.Template.Spec.Affinity).NodeAffinity.PreferredDuringSchedulingIgnoredDuringExecution.First(r => !r.WeightValid).Weight));

            // A rule with no preference or match expressions counts as valid (?? true). The
            // message shows the key of the first invalid expression in the first failing rule.
            if (resource?.Spec?.Template?.Spec?.Affinity?.NodeAffinity?.PreferredDuringSchedulingIgnoredDuringExecution?.All(r => r.Preference?.MatchExpressions?.All(p => p.KeyValid) ?? true) == false)
                error(ctx, V1InvalidPreferredScheduleKey, value => value.Replace("#{ScheduleKey}", ((Affinity)resource.Spec.Template.Spec.Affinity).NodeAffinity.PreferredDuringSchedulingIgnoredDuringExecution.First(r => r.Preference?.MatchExpressions?.All(p => p.KeyValid) == false).Preference.MatchExpressions.First(p => p.KeyValid == false).Key));

            if (resource?.Spec?.Template?.Spec?.Affinity?.NodeAffinity?.PreferredDuringSchedulingIgnoredDuringExecution?.All(r => r.Preference?.MatchExpressions?.All(p => p.ValuesValid) ?? true) == false)
                error(ctx, V1InvalidPreferredScheduleValue, value =>
                {
                    // The list pattern matches exactly one value, which is then shown. Any other
                    // count shows "Multiple values provided" instead.
                    var values = ((Affinity)resource.Spec.Template.Spec.Affinity).NodeAffinity.PreferredDuringSchedulingIgnoredDuringExecution.First(r => r.Preference?.MatchExpressions?.All(p => p.ValuesValid) == false).Preference.MatchExpressions.First(p => p.ValuesValid == false).Values is [var singleValue]
                        ? singleValue
                        : "Multiple values provided";
                    return value.Replace("#{ScheduleValue}", values);
                });

            if (resource?.Spec?.Template?.Spec?.Affinity?.NodeAffinity?.PreferredDuringSchedulingIgnoredDuringExecution?.All(r => r.Preference?.MatchExpressions?.All(p => p.OperatorValid) ?? true) == false)
                error(ctx, V1InvalidPreferredScheduleOperator, value => value.Replace("#{ScheduleOperator}", ((Affinity)resource.Spec.Template.Spec.Affinity).NodeAffinity.PreferredDuringSchedulingIgnoredDuringExecution.First(r => r.Preference?.MatchExpressions?.All(p => p.OperatorValid) == false).Preference.MatchExpressions.First(p => p.OperatorValid == false).Operator));

        }
        /// <summary>
        /// On top of the shared checks, a Deployment's revision history limit must be valid when it
        /// is set.
        /// </summary>
        void ValidateDeployment(DeploymentActionValidationContext ctx, Deployment deployment)
        {
            ValidateCommonBase(ctx, deployment);
            if (deployment.Spec?.RevisionHistoryLimitValid == false)
                error(ctx, V1InvalidDeploymentRevisionHistoryLimit);
        }

        void ValidateJob(DeploymentActionValidationContext ctx, Job job)
        {
            ValidateCommonBase(ctx, job);
        }

        /// <summary>
        /// On top of the shared checks, validates StatefulSet replicas, pod management policy,
        /// service settings, partition and each volume claim template.
        /// </summary>
        void ValidateStatefulSet(DeploymentActionValidationContext ctx, StatefulSet statefulSet)
        {
            ValidateCommonBase(ctx, statefulSet);

            if (statefulSet?.Spec?.ReplicasValid == false)
            {
                error(ctx, SsInvalidReplicas);
            }

            if (statefulSet?.Spec?.PodManagementPolicyValid == false)
            {
                error(ctx, SsInvalidPodManagementPolicy);
            }

            if (statefulSet?.Spec?.ServiceTypeValid == false)
            {
                error(ctx, SsInvalidServiceType);
            }

            // The service name is required only when ServiceType equals "External" exactly, since
            // == is case sensitive. A missing validity flag counts as invalid here.
            if (statefulSet?.Spec?.ServiceType == "External" && statefulSet?.Spec?.ServiceNameValid != true)
            {
                error(ctx, SsInvalidServiceName);
            }

            if (statefulSet?.Spec?.UpdateStrategy?.RollingUpdate?.PartitionValid == false)
            {
                error(ctx, SsInvalidPartition);
            }

            // With a null template list, ! gives null and ?? false turns it into no error. A
            // template missing its spec, resources or requests counts as valid.
            if (!statefulSet?.Spec?.VolumeClaimTemplates?.All(c => c?.Spec?.Resources?.Requests?.StorageValid ?? true) ?? false)
            {
                error(ctx, SsInvalidVolumeClaimTemplateRequestStorage);
            }

            if (!statefulSet?.Spec?.VolumeClaimTemplates?.All(c => c?.Spec?.Resources?.Limits?.StorageValid ?? true) ?? false)
            {
                error(ctx, SsInvalidVolumeClaimTemplateLimitStorage);
            }

            // The limit-versus-request comparison runs only when no template has an explicitly
            // invalid storage value, so unparseable quantities are never compared. A null list
            // gives true here, and the Any below gives false.
            if (statefulSet?.Spec?.VolumeClaimTemplates?.All(c => c.Spec?.Resources?.Limits?.StorageValid != false && c.Spec?.Resources?.Requests?.StorageValid != false) ?? true)
            {
                // Both quantities must be present and parse with KubernetesQuantity.TryCreate. For
                // example, a limit of 1Gi with a request of 2Gi gives limitStorage < reqStorage
                // and reports the error.
                if (statefulSet?.Spec?.VolumeClaimTemplates?.Any(c => c.Spec?.Resources?.Limits?.Storage is not null &&
                                                                      KubernetesQuantity.TryCreate(c.Spec?.Resources?.Limits?.Storage, out var limitStorage) &&
                                                                      c.Spec?.Resources?.Requests?.Storage is not null &&
                                                                      KubernetesQuantity.TryCreate(c.Spec?.Resources?.Requests?.Storage, out var reqStorage) &&
                                                                      limitStorage < reqStorage) ?? false)
                {
                    error(ctx, SsInvalidVolumeClaimTemplateLimitStorageTooSmall);
                }
            }

            // Unlike the volume mode check, a template without a spec fails here (?? false), so
            // access modes are in effect required.
            if (!statefulSet?.Spec?.VolumeClaimTemplates?.All(c => c?.Spec?.AccessModesValid ?? false) ?? false)
            {
                error(ctx, SsInvalidVolumeClaimTemplateAccessModes);
            }

            if (!statefulSet?.Spec?.VolumeClaimTemplates?.All(c => c?.Spec?.VolumeModeValid ?? true) ?? false)
            {
                error(ctx, SsInvalidVolumeClaimTemplateVolumeMode);
            }

            // A template with missing metadata fails the name check.
            if (!statefulSet?.Spec?.VolumeClaimTemplates?.All(c => c?.Metadata?.NameValid ?? false) ?? false)
            {
                error(ctx, SsInvalidVolumeClaimTemplateName);
            }

            // A template with missing spec fails the storage class name check.
            if (!statefulSet?.Spec?.VolumeClaimTemplates?.All(c => c?.Spec?.StorageClassNameValid ?? false) ?? false)
            {
                error(ctx, SsInvalidVolumeClaimTemplateStorageClassName);
            }
        }

        /// <summary>
        /// Only a name flag that is present and false is reported. A null service or metadata
        /// passes.
        /// </summary>
        void ValidateService(DeploymentActionValidationContext ctx, Service service)
        {
            if (service?.Metadata?.NameValid == false)
                error(ctx, S1InvalidServiceName);
        }

        /// <summary>
        /// Renders the resources from the properties and variables, then reports at most one error
        /// for the first failing status.
        /// </summary>
        void ValidateGeneratedYaml(DeploymentActionValidationContext ctx)
        {
            var generator = CreateResourceGenerator(ctx.Properties, ctx.Variables);
            var results = generator.Generate(ctx.Properties, ctx.Variables);
            var status = results.Validate();

            if (status != KubernetesValidationCode.Success)
            {
                // A custom error for the status takes priority. Its API version fills
                // #{KubernetesResourceApiVersion}, or an empty string when it is null, and no
                // other error is added.
                var customError = GetCustomErrorResult(status);
                if (customError != null)
                {
                    error(ctx, customError.Value.ErrorMessage, v => v.Replace("#{KubernetesResourceApiVersion}", customError.Value.KubernetesResourceApiVersion ?? string.Empty));
                    return;
                }

                switch (status)
                {
                    case KubernetesValidationCode.ResourceNameInvalid:
                        // Each failed resource name is wrapped in double quotes and the list is
                        // joined with JoinWithCommaAnd before it fills #{ResourceNames}.
                        error(ctx, V1InvalidRuntimeResourceName, value => value.Replace("#{ResourceNames}", results.GetValidationFailedResourceNames().Select(r => $"\"{r}\"").JoinWithCommaAnd()));
                        break;
                    case KubernetesValidationCode.ResourceNameTooLong:
                        error(ctx, V1InvalidRuntimeResourceNameTooLong, value => value.Replace("#{ResourceNames}", results.GetValidationFailedResourceNames().Select(r => $"\"{r}\"").JoinWithCommaAnd()));
                        break;
                    case KubernetesValidationCode.YamlParseFailed:
                        error(ctx, V1UnableToParseYaml);
                        break;
                    // Any other non-success code without a custom error gets the general rendering
                    // error.
                    default:
                        error(ctx, V1UnableToRenderKubernetesYaml);
                        break;
                }
            }
        }
    }
}
