/*
 * Registers FluentValidation rules for the Kubernetes deploy-containers action and turns the
 * action's flat string property dictionary into typed Kubernetes resource objects.
 * AddDeploymentValidationRule first filters on the action type, then adds StatefulSet rules, Job
 * rules or service rules according to the DeploymentResourceType property and
 * HasServiceDefinition. The Build helpers share one pattern: look up each known
 * "Octopus.Action.KubernetesContainers.*" key, use null when it is absent, and pass the raw
 * strings in a fixed order to the matching static factory. DeploymentLabels is the only value the
 * main resource builders parse, and they turn it into a StringDictionary. GetMainResource chooses
 * the builder from the resource type, and the Secret and ConfigMap builders return null unless
 * their feature appears in the enabled-features list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FluentValidation;
using Newtonsoft.Json;
using Octopus.Kubernetes.Resources;
using Octopus.Kubernetes.Resources.Configmap;
using Octopus.Kubernetes.Resources.Deployment;
using Octopus.Kubernetes.Resources.Job;
using Octopus.Kubernetes.TypeConverters;
using Octopus.Server.Extensibility.Sashimi.Server.Contracts.ActionHandlers.Validation;
using Octopus.Variables;

namespace Octopus.Kubernetes.Validation
{
    internal partial class KubernetesDeployContainersActionValidator : KubernetesDeploymentActionValidator
    {
        /// <summary>
        /// Registers the conditions once on the shared validator. Because the When calls are
        /// nested, the StatefulSet, Job and service conditions only take effect for contexts whose
        /// action type matches the outer predicate. Each predicate is evaluated again for every
        /// context that is validated.
        /// </summary>
        public override void AddDeploymentValidationRule(
            AbstractValidator<DeploymentActionValidationContext> validator)
        {
            // The comparison uses string equality, so it is ordinal and case-sensitive. Any other
            // action type, including one that differs only in letter case, gets none of the rules
            // below.
            validator.When(
                ctx => ctx.ActionType == "Octopus.KubernetesDeployContainers",
                () =>
                {
                    // The resource type is compared case-insensitively, so "statefulset" and
                    // "STATEFULSET" both add the StatefulSet rules. A missing property makes
                    // TryGetValue return false, and no StatefulSet rules apply. Deployment and
                    // DaemonSet get no type-specific rules at this level.
                    validator.When(ctx => ctx.Properties.TryGetValue("Octopus.Action.KubernetesContainers.DeploymentResourceType", out var resourceType)
                                          && "StatefulSet".Equals(resourceType, StringComparison.OrdinalIgnoreCase),
                                   () => AddStatefulSetRules(validator));
                    // This reads the same property as the StatefulSet condition, so for a given
                    // context at most one of the two branches can match. "job" in any letter case
                    // selects AddJobRules.
                    validator.When(ctx => ctx.Properties.TryGetValue("Octopus.Action.KubernetesContainers.DeploymentResourceType", out var resourceType)
                                          && "Job".Equals(resourceType, StringComparison.OrdinalIgnoreCase),
                                   () => AddJobRules(validator));
                    // This condition does not depend on the resource type. A context with a
                    // service definition gets the service rules in addition to any StatefulSet or
                    // Job rules.
                    validator.When(HasServiceDefinition, () => AddServiceRules(validator));
                });
        }

        /// <summary>
        /// Returns true only when the EnabledFeatures property exists and one of its entries, after
        /// splitting on YamlPropertyExtensionMethods.FeatureDelimiter, equals the feature exactly.
        /// The match is case-sensitive, and entries are not trimmed, so an entry with a leading
        /// space will not match.
        /// </summary>
        private static bool FeatureEnabled(DeploymentActionValidationContext deploymentAction, string feature)
        {
            if (deploymentAction.Properties.TryGetValue(KnownVariables.Action.EnabledFeatures, out string? features))
            {
                // The property is read as a nullable string. A stored null short-circuits through
                // ?. and the ?? turns it into false, so Split is never called on null.
                return features?.Split(YamlPropertyExtensionMethods.FeatureDelimiter).Contains(feature) ?? false;
            }

            return false;
        }
        
        /// <summary>
        /// Builds a generic Secret only when "Octopus.Features.KubernetesSecret" appears in the
        /// enabled features, and returns null otherwise. Example:
        /// "Octopus.Features.KubernetesConfigMap,Octopus.Features.KubernetesSecret" splits into two
        /// entries, the second matches, and a Secret is built. With only the ConfigMap feature
        /// listed, the result is null.
        /// </summary>
        private static Secret? BuildSecret(
            IReadOnlyDictionary<string, string> dict)
        {
            // This check splits on a literal comma instead of FeatureDelimiter and does no
            // trimming. The value must therefore list the feature name exactly between commas.
            if (!dict.TryGetValue(KnownVariables.Action.EnabledFeatures, out var features) 
                || !features.Split(',').Contains("Octopus.Features.KubernetesSecret"))
            {
                return null;
            }

            // A missing SecretName passes null to BuildGenericSecret. No default name is applied
            // here.
            var secretName = dict.TryGetValue("Octopus.Action.KubernetesContainers.SecretName", out var s) ? s : null;
            // SecretValues is stored as a JSON string and parsed into key/value pairs by
            // DeserializeJsonDictionary. When the key is absent, an empty dictionary is used, so
            // the factory always receives a dictionary object from this method.
            var secretData = dict.TryGetValue("Octopus.Action.KubernetesContainers.SecretValues", out var v)
                ? v.DeserializeJsonDictionary()
                : new Dictionary<string, string>();
            var deploymentLabels = dict.TryGetValue("Octopus.Action.KubernetesContainers.DeploymentLabels", out var l) ? l : null;
           
            // The raw label string goes through GetJsonObject before Newtonsoft deserializes it
            // into a StringDictionary. When the key is missing, null is handed to that extension
            // method. Secret, ConfigMap and every main resource builder read labels from this same
            // DeploymentLabels key.
            var labels = JsonConvert.DeserializeObject<StringDictionary>(deploymentLabels.GetJsonObject());

            return Secret.BuildGenericSecret(secretName, secretData, labels);
        }
        
        /// <summary>
        /// Builds a ConfigMap only when "Octopus.Features.KubernetesConfigMap" appears in the
        /// comma-split enabled features, and returns null otherwise. The feature check and the
        /// label handling follow the same rules as BuildSecret.
        /// </summary>
        private static ConfigMap? BuildConfigMap(
            IReadOnlyDictionary<string, string> dict)
        {
            if (!dict.TryGetValue(KnownVariables.Action.EnabledFeatures, out var features) 
                || !features.Split(',').Contains("Octopus.Features.KubernetesConfigMap"))
            {
                return null;
            }

            var configMapName = dict.TryGetValue("Octopus.Action.KubernetesContainers.ConfigMapName", out var c) ? c : null;
            // Unlike the secret values, the ConfigMap values are not parsed here. The raw JSON
            // string, or null when the key is absent, goes to the builder's
            // WithUnevaluatedJsonKeyValues.
            var configMapValues = dict.TryGetValue("Octopus.Action.KubernetesContainers.ConfigMapValues", out var m) ? m : null;
            var deploymentLabels = dict.TryGetValue("Octopus.Action.KubernetesContainers.DeploymentLabels", out var l) ? l : null;
           
            var labels = JsonConvert.DeserializeObject<StringDictionary>(deploymentLabels.GetJsonObject());

            // The builder collects the name, values and labels, and Build produces the result.
            // Missing name or values reach the builder as null.
            return new ConfigMapBuilder()
                .WithName(configMapName)
                .WithUnevaluatedJsonKeyValues(configMapValues)
                .WithLabels(labels)
                .Build();
        }

        /// <summary>
        /// Chooses the workload builder from DeploymentResourceType and returns the result through
        /// the common ICommonBase&lt;ICommonBaseSpec&gt; interface, so callers can treat every
        /// workload the same way. The comparisons ignore case. Example: "daemonset" goes to
        /// BuildDaemonSet, and a missing, empty or "   " value falls back to BuildDeployment.
        /// </summary>
        private static ICommonBase<ICommonBaseSpec> GetMainResource(IReadOnlyDictionary<string, string> dict)
        {
            // The return value of TryGetValue is ignored. When the key is missing, the out
            // variable is left at its default of null, and the whitespace check below handles that
            // case.
            dict.TryGetValue(
                "Octopus.Action.KubernetesContainers.DeploymentResourceType",
                out var deploymentResourceType);

            // The IsNullOrWhiteSpace check comes first, so Equals is never called on a null value.
            if (string.IsNullOrWhiteSpace(deploymentResourceType) || deploymentResourceType.Equals(
                    "Deployment",
                    StringComparison.OrdinalIgnoreCase))
            {
                return BuildDeployment(dict);
            }

            // Branches are tested in order, but each compares against a distinct literal, so at
            // most one can match.
            if (deploymentResourceType.Equals(
                    "StatefulSet",
                    StringComparison.OrdinalIgnoreCase))
            {
                return BuildStatefulSet(dict);
            }

            if (deploymentResourceType.Equals(
                    "DaemonSet",
                    StringComparison.OrdinalIgnoreCase))
            {
                return BuildDaemonSet(dict);
            }
            
            if (deploymentResourceType.Equals(
                    "Job",
                    StringComparison.OrdinalIgnoreCase))
            {
                return BuildJob(dict);
            }

            // Any other value, for example "CronJob", throws a general Exception carrying this
            // message. No resource is returned in that case.
            throw new Exception("Octopus.Action.KubernetesContainers.DeploymentResourceType must be empty or set to Deployment, StatefulSet or DaemonSet");
        }

        /// <summary>
        /// Gathers the StatefulSet settings as raw strings and passes them to
        /// StatefulSet.BuildStatefulSet. Any key that is absent becomes null, and no conversion or
        /// range checking happens here. Besides the pod-level settings shared with the other
        /// builders, this method reads PodManagementPolicy, ServiceNameType, ServiceName,
        /// StatefulSetServiceName, PersistentVolumeClaims and Partition.
        /// </summary>
        private static StatefulSet BuildStatefulSet(IReadOnlyDictionary<string, string> dict)
        {
            var deploymentName = dict.TryGetValue("Octopus.Action.KubernetesContainers.DeploymentName", out var dn) ? dn : null;
            // Numeric settings stay as text. Example: Replicas "3" is passed on as the string "3",
            // and any parsing is up to the factory.
            var replica = dict.TryGetValue("Octopus.Action.KubernetesContainers.Replicas", out var replicas) ? replicas : null;
            var revision = dict.TryGetValue("Octopus.Action.KubernetesContainers.RevisionHistoryLimit", out var rh) ? rh : null;
            var podManagement = dict.TryGetValue("Octopus.Action.KubernetesContainers.PodManagementPolicy", out var pm) ? pm : null;
            var serviceNameType = dict.TryGetValue("Octopus.Action.KubernetesContainers.ServiceNameType", out var snt) ? snt : null;
            var serviceName = dict.TryGetValue("Octopus.Action.KubernetesContainers.ServiceName", out var sn) ? sn : null;
            var statefulSetServiceName = dict.TryGetValue("Octopus.Action.KubernetesContainers.StatefulSetServiceName", out var sss) ? sss : null;
            var persistentVolumeClaims = dict.TryGetValue("Octopus.Action.KubernetesContainers.PersistentVolumeClaims", out var pvc) ? pvc : null;
            var dnsPolicy = dict.TryGetValue("Octopus.Action.KubernetesContainers.DnsPolicy", out var dp) ? dp : null;
            var dnsConfigNameservers = dict.TryGetValue("Octopus.Action.KubernetesContainers.DnsConfigNameservers", out var dcns) ? dcns : null;
            var dnsConfigSearches = dict.TryGetValue("Octopus.Action.KubernetesContainers.DnsConfigSearches", out var dcs) ? dcs : null;
            var dnsConfigOptions = dict.TryGetValue("Octopus.Action.KubernetesContainers.DnsConfigOptions", out var dco) ? dco : null;
            var hostNetwork = dict.TryGetValue("Octopus.Action.KubernetesContainers.HostNetwork", out var hn) ? hn : null;
            var period = dict.TryGetValue("Octopus.Action.KubernetesContainers.TerminationGracePeriodSeconds", out var gp) ? gp : null;
            var style = dict.TryGetValue("Octopus.Action.KubernetesContainers.DeploymentStyle", out var ds) ? ds : null;
            var partition = dict.TryGetValue("Octopus.Action.KubernetesContainers.Partition", out var p) ? p : null;
            // Containers and the other structured settings below are passed on as their stored
            // strings. Their format is not checked here.
            var containers = dict.TryGetValue("Octopus.Action.KubernetesContainers.Containers", out var cs) ? cs : null;
            var podReadinessGates = dict.TryGetValue("Octopus.Action.KubernetesContainers.PodReadinessGates", out var prg) ? prg : null;
            // Volumes are read from the CombinedVolumes key, not from a key named Volumes.
            var volumes = dict.TryGetValue("Octopus.Action.KubernetesContainers.CombinedVolumes", out var vs) ? vs : null;
            
            // The pod security settings are read one key each and passed individually. This method
            // does not group them into a single security-context object.
            var podSecurityFsGroup = dict.TryGetValue("Octopus.Action.KubernetesContainers.PodSecurityFsGroup", out var psfg)
                ? psfg
                : null;

            var podSecurityRunAsGroup = dict.TryGetValue("Octopus.Action.KubernetesContainers.PodSecurityRunAsGroup", out var psrag)
                ? psrag
                : null;

            var podSecurityRunAsUser = dict.TryGetValue("Octopus.Action.KubernetesContainers.PodSecurityRunAsUser", out var psrau)
                ? psrau
                : null;

            var podSecurityRunAsNonRoot = dict.TryGetValue("Octopus.Action.KubernetesContainers.PodSecurityRunAsNonRoot", out var psranr) ? psranr : null;

            var podSecuritySeLinuxLevel = dict.TryGetValue("Octopus.Action.KubernetesContainers.PodSecuritySeLinuxLevel", out var pssell) ? pssell : null;

            var podSecuritySeLinuxRole = dict.TryGetValue("Octopus.Action.KubernetesContainers.PodSecuritySeLinuxRole", out var pssetr) ? pssetr : null;

            var podSecuritySeLinuxType = dict.TryGetValue("Octopus.Action.KubernetesContainers.PodSecuritySeLinuxType", out var pssellt) ? pssellt : null;

            var podSecuritySeLinuxUser = dict.TryGetValue("Octopus.Action.KubernetesContainers.PodSecuritySeLinuxUser", out var pssellu) ? pssellu : null;

            var podSecuritySupplementalGroups = dict.TryGetValue("Octopus.Action.KubernetesContainers.PodSecuritySupplementalGroups", out var pssg) ? pssg : null;

            var podSecuritySysctls = dict.TryGetValue("Octopus.Action.KubernetesContainers.PodSecuritySysctls", out var pss) ? pss : null;
            var deploymentAnnotations = dict.TryGetValue("Octopus.Action.KubernetesContainers.DeploymentAnnotations", out var da) ? da : null;
            var podAnnotations = dict.TryGetValue("Octopus.Action.KubernetesContainers.PodAnnotations", out var pa) ? pa : null;
            var podAffinity = dict.TryGetValue("Octopus.Action.KubernetesContainers.PodAffinity", out var pa1) ? pa1 : null;
            var podAntiAffinity = dict.TryGetValue("Octopus.Action.KubernetesContainers.PodAntiAffinity", out var paa1) ? paa1 : null;
            var nodeAffinity = dict.TryGetValue("Octopus.Action.KubernetesContainers.NodeAffinity", out var na) ? na : null;
            var tolerations = dict.TryGetValue("Octopus.Action.KubernetesContainers.Tolerations", out var tolerations1) ? tolerations1 : null;
            var nodeSelectors = dict.TryGetValue("Octopus.Action.KubernetesContainers.NodeSelectors", out var ns) ? ns : null;
            var serviceAccountName = dict.TryGetValue("Octopus.Action.KubernetesContainers.PodServiceAccountName", out var sa) ? sa : null;
            var restartPolicy = dict.TryGetValue("Octopus.Action.KubernetesContainers.RestartPolicy", out var rp) ? rp : null;
            var priorityClassName = dict.TryGetValue("Octopus.Action.KubernetesContainers.PriorityClassName", out var pc) ? pc : null;
            var hostAliases = dict.TryGetValue("Octopus.Action.KubernetesContainers.HostAliases", out var hal) ? hal : null;
            // The labels string is read last and parsed only at the call site below. It is the one
            // argument that is not passed as a raw string.
            var deploymentLabels = dict.TryGetValue("Octopus.Action.KubernetesContainers.DeploymentLabels", out var l) ? l : null;
            

            // The arguments are positional and nearly all are strings. If two are swapped, the
            // code still compiles but fills the wrong field, so this order must follow the
            // factory's parameter list exactly.
            return StatefulSet.BuildStatefulSet(
                deploymentName,
                replica,
                revision,
                podManagement,
                serviceNameType,
                serviceName,
                statefulSetServiceName,
                persistentVolumeClaims,
                dnsPolicy,
                dnsConfigNameservers,
                dnsConfigSearches,
                dnsConfigOptions,
                hostNetwork,
                period,
                style,
                partition,
                containers,
                podReadinessGates,
                volumes,
                podSecurityFsGroup,
                podSecurityRunAsGroup,
                podSecurityRunAsUser,
                podSecurityRunAsNonRoot,
                podSecuritySeLinuxLevel,
                podSecuritySeLinuxRole,
                podSecuritySeLinuxType,
                podSecuritySeLinuxUser,
                podSecuritySupplementalGroups,
                podSecuritySysctls,
                deploymentAnnotations,
                podAnnotations,
                podAffinity,
                podAntiAffinity,
                nodeAffinity,
                tolerations,
                nodeSelectors,
                serviceAccountName,
                restartPolicy,
                priorityClassName,
                hostAliases,
                JsonConvert.DeserializeObject<StringDictionary>(deploymentLabels.GetJsonObject()));
        }

        /// <summary>
        /// Gathers the DaemonSet settings the same way as BuildStatefulSet, with a null for each
        /// missing key. It leaves out the StatefulSet-only keys and adds MaxUnavailable. Replicas
        /// and RevisionHistoryLimit are still read and passed to the factory.
        /// </summary>
        private static DaemonSet BuildDaemonSet(IReadOnlyDictionary<string, string> dict)
        {
            var deploymentName = dict.TryGetValue("Octopus.Action.KubernetesContainers.DeploymentName", out var dn) ? dn : null;
            var replica = dict.TryGetValue("Octopus.Action.KubernetesContainers.Replicas", out var replicas) ? replicas : null;
            var revision = dict.TryGetValue("Octopus.Action.KubernetesContainers.RevisionHistoryLimit", out var rh) ? rh : null;
            var dnsPolicy = dict.TryGetValue("Octopus.Action.KubernetesContainers.DnsPolicy", out var dp) ? dp : null;
            var dnsConfigNameservers = dict.TryGetValue("Octopus.Action.KubernetesContainers.DnsConfigNameservers", out var dcns) ? dcns : null;
            var dnsConfigSearches = dict.TryGetValue("Octopus.Action.KubernetesContainers.DnsConfigSearches", out var dcs) ? dcs : null;
            var dnsConfigOptions = dict.TryGetValue("Octopus.Action.KubernetesContainers.DnsConfigOptions", out var dco) ? dco : null;
            var hostNetwork = dict.TryGetValue("Octopus.Action.KubernetesContainers.HostNetwork", out var hn) ? hn : null;
            var period = dict.TryGetValue("Octopus.Action.KubernetesContainers.TerminationGracePeriodSeconds", out var gp) ? gp : null;
            var style = dict.TryGetValue("Octopus.Action.KubernetesContainers.DeploymentStyle", out var ds) ? ds : null;
            // MaxUnavailable is read here for the DaemonSet update settings. MaxSurge is not read
            // by this builder.
            var unavailable = dict.TryGetValue("Octopus.Action.KubernetesContainers.MaxUnavailable", out var mu) ? mu : null;
            var containers = dict.TryGetValue("Octopus.Action.KubernetesContainers.Containers", out var cs) ? cs : null;
            var podReadinessGates = dict.TryGetValue("Octopus.Action.KubernetesContainers.PodReadinessGates", out var prg) ? prg : null;
            var volumes = dict.TryGetValue("Octopus.Action.KubernetesContainers.CombinedVolumes", out var vs) ? vs : null;
            
            var podSecurityFsGroup = dict.TryGetValue("Octopus.Action.KubernetesContainers.PodSecurityFsGroup", out var psfg)
                ? psfg
                : null;

            var podSecurityRunAsGroup = dict.TryGetValue("Octopus.Action.KubernetesContainers.PodSecurityRunAsGroup", out var psrag)
                ? psrag
                : null;

            var podSecurityRunAsUser = dict.TryGetValue("Octopus.Action.KubernetesContainers.PodSecurityRunAsUser", out var psrau)
                ? psrau
                : null;

            var podSecurityRunAsNonRoot = dict.TryGetValue("Octopus.Action.KubernetesContainers.PodSecurityRunAsNonRoot", out var psranr) ? psranr : null;

            var podSecuritySeLinuxLevel = dict.TryGetValue("Octopus.Action.KubernetesContainers.PodSecuritySeLinuxLevel", out var pssell) ? pssell : null;

            var podSecuritySeLinuxRole = dict.TryGetValue("Octopus.Action.KubernetesContainers.PodSecuritySeLinuxRole", out var pssetr) ? pssetr : null;

            var podSecuritySeLinuxType = dict.TryGetValue("Octopus.Action.KubernetesContainers.PodSecuritySeLinuxType", out var pssellt) ? pssellt : null;

            var podSecuritySeLinuxUser = dict.TryGetValue("Octopus.Action.KubernetesContainers.PodSecuritySeLinuxUser", out var pssellu) ? pssellu : null;

            var podSecuritySupplementalGroups = dict.TryGetValue("Octopus.Action.KubernetesContainers.PodSecuritySupplementalGroups", out var pssg) ? pssg : null;

            var podSecuritySysctls = dict.TryGetValue("Octopus.Action.KubernetesContainers.PodSecuritySysctls", out var pss) ? pss : null;
            var deploymentAnnotations = dict.TryGetValue("Octopus.Action.KubernetesContainers.DeploymentAnnotations", out var da) ? da : null;
            var podAnnotations = dict.TryGetValue("Octopus.Action.KubernetesContainers.PodAnnotations", out var pa) ? pa : null;
            var podAffinity = dict.TryGetValue("Octopus.Action.KubernetesContainers.PodAffinity", out var pa1) ? pa1 : null;
            var podAntiAffinity = dict.TryGetValue("Octopus.Action.KubernetesContainers.PodAntiAffinity", out var paa1) ? paa1 : null;
            var nodeAffinity = dict.TryGetValue("Octopus.Action.KubernetesContainers.NodeAffinity", out var na) ? na : null;
            var tolerations = dict.TryGetValue("Octopus.Action.KubernetesContainers.Tolerations", out var tolerations1) ? tolerations1 : null;
            var nodeSelectors = dict.TryGetValue("Octopus.Action.KubernetesContainers.NodeSelectors", out var ns) ? ns : null;
            var serviceAccountName = dict.TryGetValue("Octopus.Action.KubernetesContainers.PodServiceAccountName", out var sa) ? sa : null;
            var restartPolicy = dict.TryGetValue("Octopus.Action.KubernetesContainers.RestartPolicy", out var rp) ? rp : null;
            var priorityClassName = dict.TryGetValue("Octopus.Action.KubernetesContainers.PriorityClassName", out var pc) ? pc : null;
            var hostAliases = dict.TryGetValue("Octopus.Action.KubernetesContainers.HostAliases", out var hal) ? hal : null;
            var deploymentLabels = dict.TryGetValue("Octopus.Action.KubernetesContainers.DeploymentLabels", out var l) ? l : null;
            
            

            // The fourth argument is a literal empty string and is not read from the dictionary.
            // Every other argument comes from the lookups above, in the factory's positional
            // order.
            return DaemonSet.BuildDaemonSet(
                deploymentName,
                replica,
                revision,
                "",
                dnsPolicy,
                dnsConfigNameservers,
                dnsConfigSearches,
                dnsConfigOptions,
                hostNetwork,
                period,
                style,
                unavailable,
                containers,
                podReadinessGates,
                volumes,
                podSecurityFsGroup,
                podSecurityRunAsGroup,
                podSecurityRunAsUser,
                podSecurityRunAsNonRoot,
                podSecuritySeLinuxLevel,
                podSecuritySeLinuxRole,
                podSecuritySeLinuxType,
                podSecuritySeLinuxUser,
                podSecuritySupplementalGroups,
                podSecuritySysctls,
                deploymentAnnotations,
                podAnnotations,
                podAffinity,
                podAntiAffinity,
                nodeAffinity,
                tolerations,
                nodeSelectors,
                serviceAccountName,
                restartPolicy,
                priorityClassName,
                hostAliases,
                JsonConvert.DeserializeObject<StringDictionary>(deploymentLabels.GetJsonObject()));
        }

        /// <summary>
        /// Builds the Deployment, which GetMainResource also uses when no resource type is set. On
        /// top of the shared pod settings, it reads DeploymentPaused, ProgressDeadlineSeconds,
        /// MaxSurge and MaxUnavailable. Missing keys become null, as in the other builders.
        /// </summary>
        private static Resources.Deployment.Deployment BuildDeployment(IReadOnlyDictionary<string, string> dict)
        {
            var deploymentName = dict.TryGetValue("Octopus.Action.KubernetesContainers.DeploymentName", out var dn) ? dn : null;
            var replica = dict.TryGetValue("Octopus.Action.KubernetesContainers.Replicas", out var replicas) ? replicas : null;
            var revision = dict.TryGetValue("Octopus.Action.KubernetesContainers.RevisionHistoryLimit", out var rh) ? rh : null;
            // In this method the local named dp holds DeploymentPaused, while the other builders
            // use dp for DnsPolicy. Each name is scoped to its own method, so the names do not
            // clash.
            var paused = dict.TryGetValue("Octopus.Action.KubernetesContainers.DeploymentPaused", out var dp) ? dp : null;
            var deadline = dict.TryGetValue("Octopus.Action.KubernetesContainers.ProgressDeadlineSeconds", out var deadline1) ? deadline1 : null;
            var dnsPolicy = dict.TryGetValue("Octopus.Action.KubernetesContainers.DnsPolicy", out var dnsPolicy1) ? dnsPolicy1 : null;
            var dnsConfigNameservers = dict.TryGetValue("Octopus.Action.KubernetesContainers.DnsConfigNameservers", out var dcns) ? dcns : null;
            var dnsConfigSearches = dict.TryGetValue("Octopus.Action.KubernetesContainers.DnsConfigSearches", out var dcs) ? dcs : null;
            var dnsConfigOptions = dict.TryGetValue("Octopus.Action.KubernetesContainers.DnsConfigOptions", out var dco) ? dco : null;
            var hostNetwork = dict.TryGetValue("Octopus.Action.KubernetesContainers.HostNetwork", out var hn) ? hn : null;
            var period = dict.TryGetValue("Octopus.Action.KubernetesContainers.TerminationGracePeriodSeconds", out var gp) ? gp : null;
            var style = dict.TryGetValue("Octopus.Action.KubernetesContainers.DeploymentStyle", out var ds) ? ds : null;
            // MaxSurge and MaxUnavailable are both read here. BuildDaemonSet reads only
            // MaxUnavailable.
            var maxSurge = dict.TryGetValue("Octopus.Action.KubernetesContainers.MaxSurge", out var ms) ? ms : null;
            var maxUnavailable = dict.TryGetValue("Octopus.Action.KubernetesContainers.MaxUnavailable", out var mu) ? mu : null;
            var containers = dict.TryGetValue("Octopus.Action.KubernetesContainers.Containers", out var cs) ? cs : null;
            var podReadinessGates = dict.TryGetValue("Octopus.Action.KubernetesContainers.PodReadinessGates", out var prg) ? prg : null;
            var volumes = dict.TryGetValue("Octopus.Action.KubernetesContainers.CombinedVolumes", out var vs) ? vs : null;
            
            var podSecurityFsGroup = dict.TryGetValue("Octopus.Action.KubernetesContainers.PodSecurityFsGroup", out var psfg)
                ? psfg
                : null;

            var podSecurityRunAsGroup = dict.TryGetValue("Octopus.Action.KubernetesContainers.PodSecurityRunAsGroup", out var psrag)
                ? psrag
                : null;

            var podSecurityRunAsUser = dict.TryGetValue("Octopus.Action.KubernetesContainers.PodSecurityRunAsUser", out var psrau)
                ? psrau
                : null;

            var podSecurityRunAsNonRoot = dict.TryGetValue("Octopus.Action.KubernetesContainers.PodSecurityRunAsNonRoot", out var psranr) ? psranr : null;

            var podSecuritySeLinuxLevel = dict.TryGetValue("Octopus.Action.KubernetesContainers.PodSecuritySeLinuxLevel", out var pssell) ? pssell : null;

            var podSecuritySeLinuxRole = dict.TryGetValue("Octopus.Action.KubernetesContainers.PodSecuritySeLinuxRole", out var pssetr) ? pssetr : null;

            var podSecuritySeLinuxType = dict.TryGetValue("Octopus.Action.KubernetesContainers.PodSecuritySeLinuxType", out var pssellt) ? pssellt : null;

            var podSecuritySeLinuxUser = dict.TryGetValue("Octopus.Action.KubernetesContainers.PodSecuritySeLinuxUser", out var pssellu) ? pssellu : null;

            var podSecuritySupplementalGroups = dict.TryGetValue("Octopus.Action.KubernetesContainers.PodSecuritySupplementalGroups", out var pssg) ? pssg : null;

            var podSecuritySysctls = dict.TryGetValue("Octopus.Action.KubernetesContainers.PodSecuritySysctls", out var pss) ? pss : null;
            var deploymentAnnotations = dict.TryGetValue("Octopus.Action.KubernetesContainers.DeploymentAnnotations", out var da) ? da : null;
            var podAnnotations = dict.TryGetValue("Octopus.Action.KubernetesContainers.PodAnnotations", out var pa) ? pa : null;
            var podAffinity = dict.TryGetValue("Octopus.Action.KubernetesContainers.PodAffinity", out var pa1) ? pa1 : null;
            var podAntiAffinity = dict.TryGetValue("Octopus.Action.KubernetesContainers.PodAntiAffinity", out var paa1) ? paa1 : null;
            var nodeAffinity = dict.TryGetValue("Octopus.Action.KubernetesContainers.NodeAffinity", out var na) ? na : null;
            var tolerations = dict.TryGetValue("Octopus.Action.KubernetesContainers.Tolerations", out var tolerations1) ? tolerations1 : null;
            var nodeSelectors = dict.TryGetValue("Octopus.Action.KubernetesContainers.NodeSelectors", out var ns) ? ns : null;
            var serviceAccountName = dict.TryGetValue("Octopus.Action.KubernetesContainers.PodServiceAccountName", out var sa) ? sa : null;
            var restartPolicy = dict.TryGetValue("Octopus.Action.KubernetesContainers.RestartPolicy", out var rp) ? rp : null;
            var priorityClassName = dict.TryGetValue("Octopus.Action.KubernetesContainers.PriorityClassName", out var pc) ? pc : null;
            var hostAliases = dict.TryGetValue("Octopus.Action.KubernetesContainers.HostAliases", out var hal) ? hal : null;
            var deploymentLabels = dict.TryGetValue("Octopus.Action.KubernetesContainers.DeploymentLabels", out var l) ? l : null;
            

            // The same positional-order rule applies here. paused and deadline sit between
            // revision and dnsPolicy, and maxSurge comes right before maxUnavailable, matching the
            // Deployment factory's parameters.
            return Resources.Deployment.Deployment.BuildDeployment(
                deploymentName,
                replica,
                revision,
                paused,
                deadline,
                dnsPolicy,
                dnsConfigNameservers,
                dnsConfigSearches,
                dnsConfigOptions,
                hostNetwork,
                period,
                style,
                maxSurge,
                maxUnavailable,
                containers,
                podReadinessGates,
                volumes,
                podSecurityFsGroup,
                podSecurityRunAsGroup,
                podSecurityRunAsUser,
                podSecurityRunAsNonRoot,
                podSecuritySeLinuxLevel,
                podSecuritySeLinuxRole,
                podSecuritySeLinuxType,
                podSecuritySeLinuxUser,
                podSecuritySupplementalGroups,
                podSecuritySysctls,
                deploymentAnnotations,
                podAnnotations,
                podAffinity,
                podAntiAffinity,
                nodeAffinity,
                tolerations,
                nodeSelectors,
                serviceAccountName,
                restartPolicy,
                priorityClassName,
                hostAliases,
                JsonConvert.DeserializeObject<StringDictionary>(deploymentLabels.GetJsonObject()));
            
        }

        /// <summary>
        /// Builds a Job from its own set of keys: Completions, Parallelism, BackoffLimit,
        /// ActiveDeadlineSeconds and TtlSecondsAfterFinished. It does not read Replicas,
        /// RevisionHistoryLimit or DeploymentStyle. The pod-level keys are shared with the other
        /// builders and are passed as raw strings, or null when absent.
        /// </summary>
        private static Job BuildJob(IReadOnlyDictionary<string, string> dict)
        {
            var deploymentName = dict.TryGetValue("Octopus.Action.KubernetesContainers.DeploymentName", out var dn) ? dn : null;
            // The out variables named replicas and rh in this method hold the Completions and
            // Parallelism values. Go by the key strings, not the variable names.
            var completions = dict.TryGetValue("Octopus.Action.KubernetesContainers.Completions", out var replicas) ? replicas : null;
            var parallelism = dict.TryGetValue("Octopus.Action.KubernetesContainers.Parallelism", out var rh) ? rh : null;
            var backoffLimit = dict.TryGetValue("Octopus.Action.KubernetesContainers.BackoffLimit", out var backoffLimit1) ? backoffLimit1 : null;
            var activeDeadlineSeconds = dict.TryGetValue("Octopus.Action.KubernetesContainers.ActiveDeadlineSeconds", out var activeDeadlineSeconds1) ? activeDeadlineSeconds1 : null;
            var ttlSecondsAfterFinished = dict.TryGetValue("Octopus.Action.KubernetesContainers.TtlSecondsAfterFinished", out var ttlSecondsAfterFinished1) ? ttlSecondsAfterFinished1 : null;
            var dnsPolicy = dict.TryGetValue("Octopus.Action.KubernetesContainers.DnsPolicy", out var dnsPolicy1) ? dnsPolicy1 : null;
            var dnsConfigNameservers = dict.TryGetValue("Octopus.Action.KubernetesContainers.DnsConfigNameservers", out var dcns) ? dcns : null;
            var dnsConfigSearches = dict.TryGetValue("Octopus.Action.KubernetesContainers.DnsConfigSearches", out var dcs) ? dcs : null;
            var dnsConfigOptions = dict.TryGetValue("Octopus.Action.KubernetesContainers.DnsConfigOptions", out var dco) ? dco : null;
            var hostNetwork = dict.TryGetValue("Octopus.Action.KubernetesContainers.HostNetwork", out var hn) ? hn : null;
            var period = dict.TryGetValue("Octopus.Action.KubernetesContainers.TerminationGracePeriodSeconds", out var gp) ? gp : null;
            // MaxSurge and MaxUnavailable are also read for the Job and passed positionally to
            // Job.BuildJob.
            var maxSurge = dict.TryGetValue("Octopus.Action.KubernetesContainers.MaxSurge", out var ms) ? ms : null;
            var maxUnavailable = dict.TryGetValue("Octopus.Action.KubernetesContainers.MaxUnavailable", out var mu) ? mu : null;
            var containers = dict.TryGetValue("Octopus.Action.KubernetesContainers.Containers", out var cs) ? cs : null;
            var podReadinessGates = dict.TryGetValue("Octopus.Action.KubernetesContainers.PodReadinessGates", out var prg) ? prg : null;
            var volumes = dict.TryGetValue("Octopus.Action.KubernetesContainers.CombinedVolumes", out var vs) ? vs : null;
            
            var podSecurityFsGroup = dict.TryGetValue("Octopus.Action.KubernetesContainers.PodSecurityFsGroup", out var psfg)
                ? psfg
                : null;

            var podSecurityRunAsGroup = dict.TryGetValue("Octopus.Action.KubernetesContainers.PodSecurityRunAsGroup", out var psrag)
                ? psrag
                : null;

            var podSecurityRunAsUser = dict.TryGetValue("Octopus.Action.KubernetesContainers.PodSecurityRunAsUser", out var psrau)
                ? psrau
                : null;

            var podSecurityRunAsNonRoot = dict.TryGetValue("Octopus.Action.KubernetesContainers.PodSecurityRunAsNonRoot", out var psranr) ? psranr : null;

            var podSecuritySeLinuxLevel = dict.TryGetValue("Octopus.Action.KubernetesContainers.PodSecuritySeLinuxLevel", out var pssell) ? pssell : null;

            var podSecuritySeLinuxRole = dict.TryGetValue("Octopus.Action.KubernetesContainers.PodSecuritySeLinuxRole", out var pssetr) ? pssetr : null;

            var podSecuritySeLinuxType = dict.TryGetValue("Octopus.Action.KubernetesContainers.PodSecuritySeLinuxType", out var pssellt) ? pssellt : null;

            var podSecuritySeLinuxUser = dict.TryGetValue("Octopus.Action.KubernetesContainers.PodSecuritySeLinuxUser", out var pssellu) ? pssellu : null;

            var podSecuritySupplementalGroups = dict.TryGetValue("Octopus.Action.KubernetesContainers.PodSecuritySupplementalGroups", out var pssg) ? pssg : null;

            var podSecuritySysctls = dict.TryGetValue("Octopus.Action.KubernetesContainers.PodSecuritySysctls", out var pss) ? pss : null;
            var deploymentAnnotations = dict.TryGetValue("Octopus.Action.KubernetesContainers.DeploymentAnnotations", out var da) ? da : null;
            var podAnnotations = dict.TryGetValue("Octopus.Action.KubernetesContainers.PodAnnotations", out var pa) ? pa : null;
            var podAffinity = dict.TryGetValue("Octopus.Action.KubernetesContainers.PodAffinity", out var pa1) ? pa1 : null;
            var podAntiAffinity = dict.TryGetValue("Octopus.Action.KubernetesContainers.PodAntiAffinity", out var paa1) ? paa1 : null;
            var nodeAffinity = dict.TryGetValue("Octopus.Action.KubernetesContainers.NodeAffinity", out var na) ? na : null;
            var tolerations = dict.TryGetValue("Octopus.Action.KubernetesContainers.Tolerations", out var tolerations1) ? tolerations1 : null;
            var nodeSelectors = dict.TryGetValue("Octopus.Action.KubernetesContainers.NodeSelectors", out var ns) ? ns : null;
            var serviceAccountName = dict.TryGetValue("Octopus.Action.KubernetesContainers.PodServiceAccountName", out var sa) ? sa : null;
            var restartPolicy = dict.TryGetValue("Octopus.Action.KubernetesContainers.RestartPolicy", out var rp) ? rp : null;
            var priorityClassName = dict.TryGetValue("Octopus.Action.KubernetesContainers.PriorityClassName", out var pc) ? pc : null;
            var hostAliases = dict.TryGetValue("Octopus.Action.KubernetesContainers.HostAliases", out var hal) ? hal : null;
            // As in the other builders, the labels string is parsed only as the last argument of
            // the factory call.
            var deploymentLabels = dict.TryGetValue("Octopus.Action.KubernetesContainers.DeploymentLabels", out var l) ? l : null;
            

            // The argument order must match Job.BuildJob's parameters. Unlike the DaemonSet call,
            // there is no style argument here, and the five Job-specific values follow
            // deploymentName directly.
            return Job.BuildJob(
                deploymentName,
                completions,
                parallelism,
                backoffLimit,
                activeDeadlineSeconds,
                ttlSecondsAfterFinished,
                dnsPolicy,
                dnsConfigNameservers,
                dnsConfigSearches,
                dnsConfigOptions,
                hostNetwork,
                period,
                maxSurge,
                maxUnavailable,
                containers,
                podReadinessGates,
                volumes,
                podSecurityFsGroup,
                podSecurityRunAsGroup,
                podSecurityRunAsUser,
                podSecurityRunAsNonRoot,
                podSecuritySeLinuxLevel,
                podSecuritySeLinuxRole,
                podSecuritySeLinuxType,
                podSecuritySeLinuxUser,
                podSecuritySupplementalGroups,
                podSecuritySysctls,
                deploymentAnnotations,
                podAnnotations,
                podAffinity,
                podAntiAffinity,
                nodeAffinity,
                tolerations,
                nodeSelectors,
                serviceAccountName,
                restartPolicy,
                priorityClassName,
                hostAliases,
                JsonConvert.DeserializeObject<StringDictionary>(deploymentLabels.GetJsonObject()));
        }
    }
}
