/*
 * Builds Kubernetes workload resources that wrap a pod template from flat string inputs, most of
 * them JSON arrays or newline-separated lists, and later fills in container images and image pull
 * secrets from deployment variables. BuildResource creates the TParent object, its TSpec with a
 * selector, a PodTemplateSpec sharing the same labels, and the PodSpec, then links them so
 * Spec.Template.Spec holds the pod spec. PopulateContainersFromPackages needs that chain in place,
 * because AddImagePullSecrets throws when any link is null. HasValues and the Metadata getter let
 * callers treat an object with nothing set as absent.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Newtonsoft.Json;
using Octopus.CoreUtilities.Extensions;
using Octopus.Kubernetes.TypeConverters;
using Octopus.Server.Extensibility.Sashimi.Server.Contracts.Variables;
using Octopus.Server.MessageContracts.Features.DeploymentEnvironments;
using Octopus.Server.MessageContracts.Features.Projects;
using Octopus.Server.MessageContracts.Features.Tenants;
using Octopus.Variables;

namespace Octopus.Kubernetes.Resources.Deployment
{
    internal abstract class CommonBase<TSpec, TParent> : ICommonBase<TSpec>, IHasValue
        where TSpec : class, ICommonBaseSpec, new()
        where TParent : CommonBase<TSpec, TParent>, new()
    {
        /// <summary>
        /// The alternation tries \r\n first, so a Windows line break counts as one separator:
        /// "a\r\nb" splits to ["a","b"], not ["a","","b"].
        /// </summary>
        private static readonly Regex AllNewlines = new Regex(@"\r\n|\r|\n");
        
        /// <summary>
        /// Used for the affinity, toleration and node selector input, so JSON members with no
        /// matching C# property are skipped during deserialization.
        /// </summary>
        protected static readonly JsonSerializerSettings JsonSerializerSettings = new()
        {
            MissingMemberHandling = MissingMemberHandling.Ignore
        };

        public string ApiVersion { get; set; } = "apps/v1";

        private ObjectMeta metadata;
        public ObjectMeta Metadata
        {
            // Reads as null unless the stored metadata exists and its HasValues() is true, so an
            // empty ObjectMeta counts as none; HasValues below relies on this.
            get => metadata?.HasValues() != true ? null : metadata;
            set => metadata = value;
        }

        public virtual TSpec Spec { get; set; }

        /// <summary>
        /// Every JSON-valued argument goes through GetJsonArray before deserialization, and labels
        /// are applied to both the resource and the pod template. The resource is returned even
        /// when every input is empty; subclasses such as DaemonSet decide whether to discard it.
        /// </summary>
        public static TParent BuildResource(
            string resourceName,
            string dnsPolicy,
            string dnsConfigNameservers,
            string dnsConfigSearches,
            string dnsConfigOptions,
            string hostnetwork,
            string terminationGracePeriodSeconds,
            string containers,
            string readinessGates,
            string volumes,
            string fsGroup,
            string runAsGroup,
            string runAsUser,
            string runAsNonRoot,
            string seLinuxLevel,
            string seLinuxRole,
            string seLinuxType,
            string seLinuxUser,
            string supplementalGroups,
            string sysctls,
            string resourceAnnotations,
            string podAnnotations,
            string podAffinity,
            string podAntiAffinity,
            string nodeAffinity,
            string tolerations,
            string nodeSelectors,
            string podServiceAccountName,
            string restartPolicy,
            string priorityClassName,
            string hostAliases,
            StringDictionary labels = null,
            Dictionary<string, string> matchLabels = null
        )
        {
            var resource = new TParent
            {
                Metadata = new ObjectMeta
                {
                    Name = resourceName,
                    Labels = labels,
                    AnnotationsRaw = JsonConvert.DeserializeObject<IEnumerable<KeyValueOption>>(resourceAnnotations.GetJsonArray())
                }
            };

            // The selector takes matchLabels, which can differ from labels; both default to null.
            var spec = new TSpec
            {
                Selector = new LabelSelector
                {
                    MatchLabels = matchLabels
                }
            };

            var template = new PodTemplateSpec
            {
                Metadata = new ObjectMeta
                {
                    Labels = labels,
                    AnnotationsRaw = JsonConvert.DeserializeObject<IEnumerable<KeyValueOption>>(podAnnotations.GetJsonArray())
                }
            };

            var podSpec = new PodSpec
            {
                DnsPolicy = dnsPolicy,
                DnsConfig = new PodDNSConfig
                {
                    Nameservers = AllNewlines.Split(dnsConfigNameservers ?? string.Empty),
                    Options = JsonConvert.DeserializeObject<List<PodDNSConfigOption>>(dnsConfigOptions.GetJsonArray()),
                    Searches = AllNewlines.Split(dnsConfigSearches ?? string.Empty)
                },
                HostNetwork = hostnetwork,
                TerminationGracePeriodSeconds = terminationGracePeriodSeconds,
                HostAliases = JsonConvert.DeserializeObject<List<HostAlias>>(hostAliases.GetJsonArray()),
                Containers = JsonConvert.DeserializeObject<List<Container>>(containers.GetJsonArray()),
                PriorityClassName = priorityClassName,
                ReadinessGates = AllNewlines.Split(readinessGates ?? string.Empty).NullCollectionWithWhitespace()?.Select(r => new PodReadinessGate
                {
                    ConditionType = r
                }),
                Volumes = JsonConvert.DeserializeObject<List<Volume>>(volumes.GetJsonArray()).Select<Volume, object>(dv => dv.Type == "RawYaml" ? dv.RawObject : dv)
                    .Where(dv => dv != null),
                SecurityContext = new PodSecurityContext
                {
                    FsGroup = fsGroup,
                    RunAsGroup = runAsGroup,
                    RunAsUser = runAsUser,
                    RunAsNonRoot = runAsNonRoot,
                    SeLinuxOptions = new SELinuxOptions
                    {
                        Level = seLinuxLevel,
                        Role = seLinuxRole,
                        Type = seLinuxType,
                        User = seLinuxUser
                    },
                    SupplementalGroupsList = supplementalGroups,
                    Sysctls = JsonConvert.DeserializeObject<List<Sysctl>>(sysctls.GetJsonArray())
                },
                Affinity = new Affinity
                {
                    PodAffinityUi = JsonConvert.DeserializeObject<List<PodAffinityUi>>(podAffinity.GetJsonArray(), JsonSerializerSettings) ?? new List<PodAffinityUi>(),
                    PodAntiAffinityUi = JsonConvert.DeserializeObject<List<PodAffinityUi>>(podAntiAffinity.GetJsonArray(), JsonSerializerSettings) ?? new List<PodAffinityUi>(),
                    NodeAffinityUi = JsonConvert.DeserializeObject<List<PodAffinityUi>>(nodeAffinity.GetJsonArray(), JsonSerializerSettings) ?? new List<PodAffinityUi>()
                },
                Tolerations = JsonConvert.DeserializeObject<List<Toleration>>(tolerations.GetJsonArray(), JsonSerializerSettings) ?? new List<Toleration>(),
                NodeSelector = JsonConvert.DeserializeObject<IEnumerable<KeyValueOption>>(nodeSelectors.GetJsonArray(), JsonSerializerSettings)?.ToStringDictionary(),
                ServiceAccountName = podServiceAccountName,
                RestartPolicy = restartPolicy
            };
            // The objects are linked from the inside out; later readers such as
            // AddImagePullSecrets walk Spec.Template.Spec.
            template.Spec = podSpec;
            spec.Template = template;
            resource.Spec = spec;

            return resource;
        }

        /// <summary>
        /// Sets each container's image from its package variable and makes names valid resource
        /// names. The image and pull secret lookups use the name before it is rewritten, so they
        /// must stay ahead of the rewrite.
        /// </summary>
        public TParent PopulateContainersFromPackages(IActionAndTargetScopedVariables variables)
        {
            // If Containers is null the whole chain is null and the list is empty. Union drops
            // duplicates by Container equality, and ToList fixes one list for both the secret pass
            // and the loop.
            var containers = (Spec?.Template?.Spec?.Containers?.Union(
                Spec?.Template?.Spec?.InitContainers ?? Enumerable.Empty<Container>())
                              ?? Enumerable.Empty<Container>()).ToList();

            AddImagePullSecrets(containers, variables);

            foreach (var c in containers)
            {
                c.Image = variables.Get(KnownVariables.Action.Packages.ImageForPackage(c.Name));
                c.Name = KubernetesUtils.NotNameCharsRegex.Replace(c.Name!, "-");
            }

            // The cast holds when the subclass passes itself as TParent, as DaemonSet does, which
            // lets calls be chained.
            return (TParent)this;
        }

        private void AddImagePullSecrets(IEnumerable<Container> containers, IActionAndTargetScopedVariables variables)
        {
            // Only containers that have a feed username variable and IsCreatingFeedSecrets
            // contribute. Feed IDs differing only in case collapse to one, so "Feeds-1" and
            // "feeds-1" give a single secret. The query is deferred until the ToList below.
            var feedIds = containers.Where(c => !string.IsNullOrEmpty(variables.Get(KnownVariables.Action.Packages.FeedUserNameForPackage(c.Name))))
                            .Where(c => c.IsCreatingFeedSecrets)
                            .Select(c => variables.Get(KnownVariables.Action.Packages.FeedIdForPackage(c.Name)))
                            .Distinct(StringComparer.OrdinalIgnoreCase);

            // These checks run before the assignment, so a missing link fails with a message
            // naming it.
            if (Spec is null) throw new InvalidOperationException("Spec is null");
            if (Spec.Template is null) throw new InvalidOperationException("Spec.Template is null");
            if (Spec.Template.Spec is null) throw new InvalidOperationException("Spec.Template.Spec is null");

            // Replaces any existing pull secrets. Project and environment IDs must be present
            // (GetOrThrow), while the tenant ID is read with Get and may be absent.
            Spec.Template.Spec.ImagePullSecrets = feedIds.Select(feedId => new LocalObjectReference
                                                         {
                                                             Name = KubernetesUtils.FeedCredentialSecretName(
                                                                 variables.GetOrThrow(KnownVariables.Project.Id).ToProjectId(),
                                                                 variables.Get(KnownVariables.Deployment.Tenant.Id).ToTenantId(),
                                                                 variables.GetOrThrow(KnownVariables.Environment.Id).ToDeploymentEnvironmentId(),
                                                                 feedId
                                                             )
                                                         })
                                                         .ToList();
        }

        /// <summary>
        /// True if the metadata survives its own empty check or the pod spec has containers or
        /// volumes; DaemonSet widens this test.
        /// </summary>
        public virtual bool HasValues()
        {
            return Metadata != null || Spec?.Template?.Spec?.Containers != null ||
                   Spec?.Template?.Spec?.Volumes != null;
        }
    }
}
