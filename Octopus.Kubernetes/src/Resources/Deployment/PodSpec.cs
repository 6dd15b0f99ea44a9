/*
 * Pod settings where each getter tidies its backing field on read, so the serializer sees only
 * real content. Strings are trimmed, empty collections turn to null, and nested objects whose
 * HasValues is false read as null. Properties marked YamlIgnore check the same values without
 * being written to the manifest. Containers and InitContainers are two filtered views over one
 * shared field.
 */
using Octopus.Kubernetes.Util;
using System.Collections.Generic;
using System.Linq;
using YamlDotNet.Serialization;
using ScalarStyle = YamlDotNet.Core.ScalarStyle;

namespace Octopus.Kubernetes.Resources.Deployment
{
    /// <summary>
    /// Pod settings built from form input; empty collections and blank strings read as null and are
    /// left out of the manifest.
    /// </summary>
    class PodSpec
    {
        /// <summary>
        /// Holds ordinary and init containers together, so assigning Containers also replaces every
        /// init container.
        /// </summary>
        IEnumerable<Container>? containers;

        public IEnumerable<Container>? Containers
        {
            // A single list holds both kinds of container; the init flag splits it into Containers
            // and InitContainers.
            get => containers?.Where(c => !c.IsInitContainer).NullCollectionWithNull();
            set => containers = value;
        }

        /// <summary>
        /// There is no setter; an init container only gets here when it is in the list given to
        /// Containers with IsInitContainer set.
        /// </summary>
        public IEnumerable<Container>? InitContainers => containers?.Where(c => c.IsInitContainer).NullCollectionWithNull();

        IEnumerable<PodReadinessGate>? readinessGates;

        public IEnumerable<PodReadinessGate>? ReadinessGates
        {
            get => readinessGates.NullEmptyCollection();
            set => readinessGates = value;
        }

        IEnumerable<object>? volumes;

        public IEnumerable<object>? Volumes
        {
            get => volumes.NullEmptyCollection();
            set => volumes = value;
        }

        IEnumerable<LocalObjectReference>? imagePullSecrets;

        public IEnumerable<LocalObjectReference>? ImagePullSecrets
        {
            get => imagePullSecrets.NullEmptyCollection();
            set => imagePullSecrets = value;
        }

        PodSecurityContext? securityContext;

        public PodSecurityContext? SecurityContext
        {
            // A null field gives a null HasValues result, and "null or false" then yields null; a
            // context whose fields are all blank reads as null the same way.
            get => securityContext?.HasValues() is null or false ? null : securityContext;
            set => securityContext = value;
        }

        /// <summary>
        /// Unlike the other nested objects, Affinity is returned just as it was set, with no
        /// HasValues filtering.
        /// </summary>
        public Affinity? Affinity { get; set; }

        IEnumerable<Toleration>? tolerations;

        public IEnumerable<Toleration>? Tolerations
        {
            get => tolerations.NullEmptyCollection();
            set => tolerations = value;
        }

        /// <summary>
        /// Kept as a string because the validity check also accepts a variable in place of a
        /// number.
        /// </summary>
        string? terminationGracePeriodSeconds;

        public string? TerminationGracePeriodSeconds
        {
            get => terminationGracePeriodSeconds.GetTrimmedOrNullField();
            set => terminationGracePeriodSeconds = value;
        }

        string? dnsPolicy;

        public string? DnsPolicy
        {
            get => dnsPolicy.GetTrimmedOrNullField();
            set => dnsPolicy = value;
        }

        PodDNSConfig? podDNSConfig;

        public PodDNSConfig? DnsConfig
        {
            // Same pattern as SecurityContext: a DNS config with nothing in it is left out of the
            // YAML.
            get => podDNSConfig?.HasValues() is null or false ? null : podDNSConfig;
            set => podDNSConfig = value;
        }

        string? hostNetwork;

        /// <summary>
        /// Plain scalar style writes the value unquoted, so true or false come out as YAML booleans
        /// rather than quoted strings.
        /// </summary>
        [YamlMember(ScalarStyle = ScalarStyle.Plain)]
        public string? HostNetwork
        {
            get => hostNetwork.GetTrimmedOrNullField();
            set => hostNetwork = value;
        }

        /// <summary>
        /// Blank is accepted; otherwise the value must be a variable or a boolean.
        /// </summary>
        [YamlIgnore]
        public bool HostNetworkValid => HostNetwork.IsEmptyVariableOrBool();

        /// <summary>
        /// A null policy is valid; otherwise one of the four names, ignoring case, or a variable.
        /// </summary>
        [YamlIgnore]
        public bool DnsPolicyValid => DnsPolicy == null || DnsPolicy.IsEmptyOrVariableOrCaseInsensitiveFixedValue("ClusterFirstWithHostNet", "ClusterFirst", "Default", "None");

        string? serviceAccountName;

        public string? ServiceAccountName
        {
            get => serviceAccountName.GetTrimmedOrNullField();
            set => serviceAccountName = value;
        }

        /// <summary>
        /// Reads the trimmed property, so a blank name turns to null and passes the null check.
        /// </summary>
        [YamlIgnore]
        public bool ServiceAccountNameValid => ServiceAccountName == null || ServiceAccountName.IsVariableOrRegex(ResourceValidation.Dns1123SubDomainRegex);

        /// <summary>
        /// Checks the raw field, not the trimmed property, so surrounding spaces reach the number
        /// check.
        /// </summary>
        [YamlIgnore]
        public bool TerminationGracePeriodSecondsValid => terminationGracePeriodSeconds.IsEmptyVariableOrNumber();

        string? restartPolicy;

        public string? RestartPolicy
        {
            get => restartPolicy.GetTrimmedOrNullField();
            set => restartPolicy = value;
        }

        /// <summary>
        /// Blank is accepted; otherwise one of the three policies, ignoring case, or a variable.
        /// </summary>
        [YamlIgnore]
        public bool RestartPolicyValid =>
            RestartPolicy.IsEmptyOrVariableOrCaseInsensitiveFixedValue("Always", "OnFailure", "Never");

        /// <summary>
        /// Stricter than RestartPolicyValid: a Job resource does not accept Always.
        /// </summary>
        [YamlIgnore]
        public bool RestartPolicyValidForJobResource =>
            RestartPolicy.IsEmptyOrVariableOrCaseInsensitiveFixedValue("OnFailure", "Never");

        string? priorityClassName;

        public string? PriorityClassName
        {
            get => priorityClassName.GetTrimmedOrNullField();
            set => priorityClassName = value;
        }

        IEnumerable<HostAlias>? hostAliases;

        public IEnumerable<HostAlias>? HostAliases
        {
            get => hostAliases.NullCollectionWithNull();
            set => hostAliases = value;
        }

        Dictionary<string, string>? nodeSelector;

        /// <summary>
        /// A null field gives a null Count, and null &gt; 0 is false, so both null and empty read
        /// as null.
        /// </summary>
        public Dictionary<string, string>? NodeSelector
        {
            // An empty dictionary reads as null, so no empty nodeSelector is written.
            get => nodeSelector?.Count > 0 ? nodeSelector : null;
            set => nodeSelector = value;
        }
    }
}
