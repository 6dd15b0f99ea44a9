
/*
 * Holds the string contracts for Kubernetes and Helm steps: command names for Calamari, action
 * type ids, variable names read from a step's settings, and bare values that those variables can
 * hold. The only logic is two small builders that form per-key variable names for config map data
 * and secret data. Consumers match these exact strings, so the string value is what counts, not
 * the member name. Nested static classes group the names by action family and by the agent's
 * script pods.
 */
namespace Octopus.Kubernetes
{
    /// <summary>
    /// Command names sent to the Calamari command builder. A rename changes which command is
    /// requested.
    /// </summary>
    public static class KubernetesCalamariCommands
    {
        /// <summary>
        /// These are lowercase and hyphenated, with no Octopus prefix, unlike every dotted variable
        /// name in KubernetesSpecialVariables. Only HelmUpgrade lacks the kubernetes- start shared
        /// by the other three.
        /// </summary>
        public const string HelmUpgrade = "helm-upgrade";
        public const string TargetDiscovery = "kubernetes-target-discovery";
        public const string ApplyRawYaml = "kubernetes-apply-raw-yaml";
        public const string Kustomize = "kubernetes-kustomize";
    }

    /// <summary>
    /// Variable names and values read by Kubernetes steps. The string is the contract, so a rename
    /// here changes which variable is read, whatever the constant is called.
    /// </summary>
    public static class KubernetesSpecialVariables
    {
        /// <summary>
        /// The nesting only shapes the C# path, for example
        /// KubernetesSpecialVariables.Action.Kubernetes.Replicas. It adds nothing to the string, so
        /// moving a member to another nested class leaves the variable it reads unchanged.
        /// </summary>
        public static class Action
        {
            /// <summary>
            /// Mixes three kinds of member: action type ids starting with Octopus.Kubernetes,
            /// variable names with long dotted prefixes, and bare values such as Deployment or
            /// RollingUpdate. Only the prefix tells them apart, so check it before using a member
            /// as a variable name.
            /// </summary>
            public static class Kubernetes
            {
                /// <summary>
                /// Must equal the Id of KubernetesRunScriptActionHandler.
                /// </summary>
                public const string RunKubectlScript = "Octopus.KubernetesRunScript";
                /// <summary>
                /// These ids run Octopus.Kubernetes straight into the action word with no dot,
                /// while KustomizeActionName below puts a dot after Kubernetes. Keep each spelling
                /// as it stands, because ids are matched exactly.
                /// </summary>
                public const string DeployContainersActionName = "Octopus.KubernetesDeployContainers";
                public const string DeployRawYamlActionName = "Octopus.KubernetesDeployRawYaml";
                public const string DeployServiceActionName = "Octopus.KubernetesDeployService";
                public const string DeployIngressActionName = "Octopus.KubernetesDeployIngress";
                public const string DeployConfigMapActionName = "Octopus.KubernetesDeployConfigMap";
                public const string DeploySecretActionName = "Octopus.KubernetesDeploySecret";
                /// <summary>
                /// Must equal the Id of KubernetesKustomizeActionHandler.
                /// </summary>
                public const string KustomizeActionName = "Octopus.Kubernetes.Kustomize";

                /// <summary>
                /// Lists every action name above. A new Kubernetes action name has to be added here
                /// too. The Helm action name is kept separately and is not included.
                /// </summary>
                public static readonly string[] AllActionTypes =
                    [ RunKubectlScript, DeployContainersActionName, DeployRawYamlActionName, DeployServiceActionName, DeployIngressActionName, DeployConfigMapActionName, DeploySecretActionName, KustomizeActionName ];

                /// <summary>
                /// These three use the Octopus.Action.Kubernetes prefix, not the
                /// KubernetesContainers one used by most names below.
                /// </summary>
                public const string StepExecutionTimeout = "Octopus.Action.Kubernetes.DeploymentTimeout";
                public const string StabilizationTimeout = "Octopus.Action.Kubernetes.StabilizationTimeout";
                public const string ResourceStatusCheckEnabled = "Octopus.Action.Kubernetes.ResourceStatusCheck";

                /// <summary>
                /// Carries the Octopus.Kubernetes prefix without the .Action segment that the
                /// timeout names above use.
                /// </summary>
                public const string SelectionStrategyVersion = "Octopus.Kubernetes.SelectionStrategyVersion";
                /// <summary>
                /// Unlike its neighbour, this string carries no Octopus prefix.
                /// </summary>
                public const string SelectionStrategyVersion2 = "SelectionStrategyVersion2";

                /// <summary>
                /// Spelled exactly as the Kubernetes kinds they name.
                /// </summary>
                public const string DeploymentResourceTypeValue = "Deployment";
                /// <summary>
                /// Kubernetes kind names are case-sensitive, so DaemonSet and StatefulSet must keep
                /// their inner capitals.
                /// </summary>
                public const string DaemonSetResourceTypeValue = "DaemonSet";
                public const string StatefulSetResourceTypeValue = "StatefulSet";
                public const string JobResourceTypeValue = "Job";

                /// <summary>
                /// These are values, not variable names.
                /// </summary>
                public const string NoneServiceType = "None";
                /// <summary>
                /// ServiceType further down is the variable name. These three are short words with
                /// no prefix.
                /// </summary>
                public const string ExternalServiceType = "External";
                public const string ManagedServiceType = "Managed";

                /// <summary>
                /// RollingUpdate, OrderedReady, Parallel, OnDelete and Recreate are spelled as in
                /// the Kubernetes API strategy and pod management fields. BlueGreen is not a
                /// Kubernetes strategy name.
                /// </summary>
                public const string RollingUpdate = "RollingUpdate";
                /// <summary>
                /// In Kubernetes, OrderedReady and Parallel are the StatefulSet podManagementPolicy
                /// values. RollingUpdate is both a Deployment strategy type and a StatefulSet or
                /// DaemonSet update strategy type.
                /// </summary>
                public const string OrderedReady = "OrderedReady";
                public const string Parallel = "Parallel";

                /// <summary>
                /// In Kubernetes, OnDelete is an update strategy type for StatefulSets and
                /// DaemonSets, not for Deployments.
                /// </summary>
                public const string OnDelete = "OnDelete";

                /// <summary>
                /// Spelled as the Kubernetes persistent volume access modes.
                /// </summary>
                public const string ReadOnlyMany = "ReadOnlyMany";
                /// <summary>
                /// Access mode values are case-sensitive in Kubernetes, so ReadWriteOnce must keep
                /// this exact casing when written into a claim.
                /// </summary>
                public const string ReadWriteMany = "ReadWriteMany";
                public const string ReadWriteOnce = "ReadWriteOnce";

                /// <summary>
                /// In Kubernetes, Recreate is valid only as a Deployment strategy type.
                /// StatefulSets and DaemonSets do not accept it.
                /// </summary>
                public const string Recreate = "Recreate";
                /// <summary>
                /// Block and Filesystem are spelled as the Kubernetes volume modes.
                /// </summary>
                public const string Block = "Block";
                /// <summary>
                /// Kubernetes uses Filesystem as the volume mode when none is set.
                /// </summary>
                public const string Filesystem = "Filesystem";
                public const string BlueGreen = "BlueGreen";

                /// <summary>
                /// From here on, most names share the Octopus.Action.KubernetesContainers prefix. A
                /// variable is found only by its full string, so a changed prefix on one member
                /// means that member reads a different variable.
                /// </summary>
                public const string DeploymentName = "Octopus.Action.KubernetesContainers.DeploymentName";
                public const string DeploymentResourceType = "Octopus.Action.KubernetesContainers.DeploymentResourceType";
                public const string PodManagementPolicy = "Octopus.Action.KubernetesContainers.PodManagementPolicy";
                public const string ServiceNameType = "Octopus.Action.KubernetesContainers.ServiceNameType";
                public const string StatefulSetServiceName = "Octopus.Action.KubernetesContainers.StatefulSetServiceName";
                public const string PersistentVolumeClaims = "Octopus.Action.KubernetesContainers.PersistentVolumeClaims";
                public const string Partition = "Octopus.Action.KubernetesContainers.Partition";
                public const string ComputedDeploymentName = "Octopus.Action.KubernetesContainers.ComputedDeploymentName";
                public const string DeploymentPaused = "Octopus.Action.KubernetesContainers.DeploymentPaused";
                /// <summary>
                /// Names ending in Seconds follow Kubernetes fields that take whole seconds, such
                /// as progressDeadlineSeconds and terminationGracePeriodSeconds.
                /// </summary>
                public const string ProgressDeadlineSeconds = "Octopus.Action.KubernetesContainers.ProgressDeadlineSeconds";
                public const string TerminationGracePeriodSeconds = "Octopus.Action.KubernetesContainers.TerminationGracePeriodSeconds";
                public const string PodReadinessGates = "Octopus.Action.KubernetesContainers.PodReadinessGates";

                public const string DeploymentNameTemplate = "Octopus.Action.KubernetesContainers.DeploymentNameTemplate";

                public const string ServiceName = "Octopus.Action.KubernetesContainers.ServiceName";
                public const string IngressName = "Octopus.Action.KubernetesContainers.IngressName";
                public const string IngressClassName = "Octopus.Action.KubernetesContainers.IngressClassName";

                public const string CustomResourceNames = "Octopus.Action.KubernetesContainers.CustomResourceNames";

                public const string IngressAnnotations = "Octopus.Action.KubernetesContainers.IngressAnnotations";

                public const string IngressTlsCertificates = "Octopus.Action.KubernetesContainers.IngressTlsCertificates";
                public const string DeploymentLabels = "Octopus.Action.KubernetesContainers.DeploymentLabels";
                public const string SelectorLabels = "Octopus.Action.KubernetesContainers.SelectorLabels";
                public const string DeploymentStyle = "Octopus.Action.KubernetesContainers.DeploymentStyle";
                /// <summary>
                /// MaxUnavailable and MaxSurge follow the Kubernetes rolling update fields, which
                /// accept either a count such as 1 or a percentage such as 25%.
                /// </summary>
                public const string MaxUnavailable = "Octopus.Action.KubernetesContainers.MaxUnavailable";
                public const string MaxSurge = "Octopus.Action.KubernetesContainers.MaxSurge";
                /// <summary>
                /// DnsPolicy and the three DnsConfig names follow the pod spec's dnsPolicy field
                /// and its dnsConfig nameservers, searches and options.
                /// </summary>
                public const string DnsPolicy = "Octopus.Action.KubernetesContainers.DnsPolicy";
                public const string DnsConfigNameservers = "Octopus.Action.KubernetesContainers.DnsConfigNameservers";
                public const string DnsConfigSearches = "Octopus.Action.KubernetesContainers.DnsConfigSearches";
                public const string DnsConfigOptions = "Octopus.Action.KubernetesContainers.DnsConfigOptions";
                public const string HostNetwork = "Octopus.Action.KubernetesContainers.HostNetwork";
                /// <summary>
                /// The stored name ends in Containers, not DeploymentContainers.
                /// </summary>
                public const string DeploymentContainers = "Octopus.Action.KubernetesContainers.Containers";
                public const string DeploymentWait = "Octopus.Action.KubernetesContainers.DeploymentWait";

                /// <summary>
                /// The stored names end in PodAffinity and PodAntiAffinity, without Settings.
                /// </summary>
                public const string PodAffinitySettings = "Octopus.Action.KubernetesContainers.PodAffinity";
                public const string PodAntiAffinitySettings = "Octopus.Action.KubernetesContainers.PodAntiAffinity";

                /// <summary>
                /// Like the two pod affinity names, the stored name ends in NodeAffinity without
                /// Settings.
                /// </summary>
                public const string NodeAffinitySettings = "Octopus.Action.KubernetesContainers.NodeAffinity";

                public const string Tolerations = "Octopus.Action.KubernetesContainers.Tolerations";
                public const string NodeSelectors = "Octopus.Action.KubernetesContainers.NodeSelectors";

                public const string CombinedVolumes = "Octopus.Action.KubernetesContainers.CombinedVolumes";

                public const string IngressRules = "Octopus.Action.KubernetesContainers.IngressRules";

                /// <summary>
                /// Replicas, RevisionHistoryLimit and MinReadySeconds follow Deployment spec field
                /// names.
                /// </summary>
                public const string Replicas = "Octopus.Action.KubernetesContainers.Replicas";
                public const string RevisionHistoryLimit = "Octopus.Action.KubernetesContainers.RevisionHistoryLimit";
                public const string MinReadySeconds = "Octopus.Action.KubernetesContainers.MinReadySeconds";

                public const string DeploymentAnnotations = "Octopus.Action.KubernetesContainers.DeploymentAnnotations";
                public const string PodAnnotations = "Octopus.Action.KubernetesContainers.PodAnnotations";
                public const string ServicePorts = "Octopus.Action.KubernetesContainers.ServicePorts";
                /// <summary>
                /// This is a variable name under the KubernetesContainers prefix. It is distinct
                /// from the bare values NoneServiceType, ExternalServiceType and ManagedServiceType
                /// above.
                /// </summary>
                public const string ServiceType = "Octopus.Action.KubernetesContainers.ServiceType";

                public const string LoadBalancerAnnotations = "Octopus.Action.KubernetesContainers.LoadBalancerAnnotations";
                /// <summary>
                /// The suffixes are spelled ClusterIp and LoadBalancerIp, not with the clusterIP
                /// and loadBalancerIP casing of a Kubernetes manifest. Copy them from here, since
                /// an exact match is needed.
                /// </summary>
                public const string ServiceClusterIp = "Octopus.Action.KubernetesContainers.ServiceClusterIp";
                public const string ServiceLoadBalancerIp = "Octopus.Action.KubernetesContainers.ServiceLoadBalancerIp";
                /// <summary>
                /// Feature names carry the same Octopus.Features prefix as the substitution feature
                /// the Kustomize handler appends to the enabled-features list.
                /// </summary>
                public const string DeploymentFeature = "Octopus.Features.KubernetesDeployment";
                public const string ServiceFeature = "Octopus.Features.KubernetesService";
                public const string IngressFeature = "Octopus.Features.KubernetesIngress";
                public const string CustomResourceFeature = "Octopus.Features.KubernetesCustomResource";
                public const string ConfigMapFeature = "Octopus.Features.KubernetesConfigMap";
                /// <summary>
                /// Separate from ConfigMapFeature, under the KubernetesContainers prefix.
                /// </summary>
                public const string ConfigMapEnabled = "Octopus.Action.KubernetesContainers.KubernetesConfigMapEnabled";

                /// <summary>
                /// Completions, Parallelism, BackoffLimit, ActiveDeadlineSeconds and
                /// TtlSecondsAfterFinished follow Job spec fields. RestartPolicy follows the pod
                /// spec field.
                /// </summary>
                public const string Completions = "Octopus.Action.KubernetesContainers.Completions";
                public const string Parallelism = "Octopus.Action.KubernetesContainers.Parallelism";
                public const string BackoffLimit = "Octopus.Action.KubernetesContainers.BackoffLimit";
                public const string ActiveDeadlineSeconds = "Octopus.Action.KubernetesContainers.ActiveDeadlineSeconds";
                public const string TtlSecondsAfterFinished = "Octopus.Action.KubernetesContainers.TtlSecondsAfterFinished";
                public const string RestartPolicy = "Octopus.Action.KubernetesContainers.RestartPolicy";

                /// <summary>
                /// Separate from SecretFeature, under the KubernetesContainers prefix.
                /// </summary>
                public const string SecretEnabled = "Octopus.Action.KubernetesContainers.KubernetesSecretEnabled";
                public const string SecretFeature = "Octopus.Features.KubernetesSecret";

                public const string DefaultRulePort = "Octopus.Action.KubernetesContainers.DefaultRulePort";
                public const string DefaultRuleServiceName = "Octopus.Action.KubernetesContainers.DefaultRuleServiceName";

                /// <summary>
                /// ConfigMapFiles is one variable. Per-key file names are separate variables built
                /// by ConfigMapDataFileName at the end of this class.
                /// </summary>
                public const string ConfigMapName = "Octopus.Action.KubernetesContainers.ConfigMapName";
                public const string ConfigMapValues = "Octopus.Action.KubernetesContainers.ConfigMapValues";
                public const string ConfigMapFiles = "Octopus.Action.KubernetesContainers.ConfigMapFiles";
                public const string ComputedConfigMapName = "Octopus.Action.KubernetesContainers.ComputedConfigMapName";

                /// <summary>
                /// The secret set mirrors the config map set, with Name, Values, Files and
                /// ComputedSecretName. Its per-key file names come from SecretDataFileName.
                /// </summary>
                public const string SecretName = "Octopus.Action.KubernetesContainers.SecretName";
                public const string SecretValues = "Octopus.Action.KubernetesContainers.SecretValues";
                public const string SecretFiles = "Octopus.Action.KubernetesContainers.SecretFiles";
                public const string ComputedSecretName = "Octopus.Action.KubernetesContainers.ComputedSecretName";

                public const string ConfigMapNameTemplate = "Octopus.Action.KubernetesContainers.ConfigMapNameTemplate";
                public const string SecretNameTemplate = "Octopus.Action.KubernetesContainers.SecretNameTemplate";

                public const string ComputedLabels = "Octopus.Action.KubernetesContainers.ComputedLabels";

                /// <summary>
                /// These follow the pod securityContext fields fsGroup, runAsGroup, runAsUser,
                /// runAsNonRoot, the four seLinuxOptions parts level, role, type and user, sysctls
                /// and supplementalGroups.
                /// </summary>
                public const string PodSecurityFsGroup = "Octopus.Action.KubernetesContainers.PodSecurityFsGroup";
                public const string PodSecurityRunAsGroup = "Octopus.Action.KubernetesContainers.PodSecurityRunAsGroup";
                public const string PodSecurityRunAsUser = "Octopus.Action.KubernetesContainers.PodSecurityRunAsUser";
                public const string PodSecurityRunAsNonRoot = "Octopus.Action.KubernetesContainers.PodSecurityRunAsNonRoot";
                public const string PodSecuritySeLinuxLevel = "Octopus.Action.KubernetesContainers.PodSecuritySeLinuxLevel";
                public const string PodSecuritySeLinuxRole = "Octopus.Action.KubernetesContainers.PodSecuritySeLinuxRole";
                public const string PodSecuritySeLinuxType = "Octopus.Action.KubernetesContainers.PodSecuritySeLinuxType";
                public const string PodSecuritySeLinuxUser = "Octopus.Action.KubernetesContainers.PodSecuritySeLinuxUser";
                public const string PodSecuritySysctls = "Octopus.Action.KubernetesContainers.PodSecuritySysctls";
                public const string PodSecuritySupplementalGroups = "Octopus.Action.KubernetesContainers.PodSecuritySupplementalGroups";

                /// <summary>
                /// The stored names end in CustomResourceYaml, not CustomResources.
                /// </summary>
                public const string CustomResources = "Octopus.Action.KubernetesContainers.CustomResourceYaml";
                /// <summary>
                /// Appends FileName to the CustomResourceYaml stem, so this is a separate variable,
                /// not a part of CustomResources.
                /// </summary>
                public const string CustomResourcesFileName = "Octopus.Action.KubernetesContainers.CustomResourceYamlFileName";

                /// <summary>
                /// Uses the Octopus.Action.Kubernetes prefix, like the timeout names.
                /// </summary>
                public const string KustomizeOverlayPath = "Octopus.Action.Kubernetes.Kustomize.OverlayPath";

                /// <summary>
                /// Distinct from KubernetesAgent.ScriptPods.ServiceAccountName at the end of this
                /// file, which uses another prefix.
                /// </summary>
                public const string PodServiceAccountName = "Octopus.Action.KubernetesContainers.PodServiceAccountName";
                public const string Namespace = "Octopus.Action.KubernetesContainers.Namespace";
                public const string PriorityClassName = "Octopus.Action.KubernetesContainers.PriorityClassName";
                public const string HostAliases = "Octopus.Action.KubernetesContainers.HostAliases";

                /// <summary>
                /// The key is inserted as given. For example, "app.conf" gives
                /// "Octopus.Action.KubernetesContainers.ConfigMapData[app.conf].FileName". A null
                /// or empty key gives "ConfigMapData[].FileName".
                /// </summary>
                public static string ConfigMapDataFileName(string key)
                    => $"Octopus.Action.KubernetesContainers.ConfigMapData[{key}].FileName";

                /// <summary>
                /// Same pattern as ConfigMapDataFileName. For example, "tls.key" gives
                /// "Octopus.Action.KubernetesContainers.SecretData[tls.key].FileName".
                /// </summary>
                public static string SecretDataFileName(string key)
                    => $"Octopus.Action.KubernetesContainers.SecretData[{key}].FileName";
            }

            /// <summary>
            /// Helm names use the Octopus.Action.Helm prefix. The action id is
            /// Octopus.HelmChartUpgrade, a different string from the helm-upgrade command name in
            /// KubernetesCalamariCommands.
            /// </summary>
            public static class Helm
            {
                /// <summary>
                /// Not part of Kubernetes.AllActionTypes.
                /// </summary>
                public const string ActionName = "Octopus.HelmChartUpgrade";
                public const string ReleaseName = "Octopus.Action.Helm.ReleaseName";
                /// <summary>
                /// Read under the Octopus.Action.Helm prefix like ReleaseName. Its package key is
                /// kept apart in Packages below.
                /// </summary>
                public const string CustomHelmExecutable = "Octopus.Action.Helm.CustomHelmExecutable";
                public const string TemplateValuesSources = "Octopus.Action.Helm.TemplateValuesSources";

                /// <summary>
                /// Holds a package key rather than a variable name, so HelmExe has no dotted
                /// prefix.
                /// </summary>
                public static class Packages
                {
                    public const string CustomHelmExePackageKey = "HelmExe";
                }
            }
        }

        /// <summary>
        /// Sits beside Action, not inside it, so the C# path is
        /// KubernetesSpecialVariables.KubernetesAgent.ScriptPods.ServiceAccountName.
        /// </summary>
        public static class KubernetesAgent
        {
            public static class ScriptPods
            {
                /// <summary>
                /// Uses the Octopus.KubernetesAgent prefix, outside the Action names.
                /// </summary>
                public const string ServiceAccountName = "Octopus.KubernetesAgent.ScriptPods.ServiceAccountName";
            }
        }
    }
}
