/*
 * Builds a Kubernetes StatefulSet from the flat string settings of a deployment step.
 * BuildStatefulSet hands the pod-level settings to the inherited BuildResource, then fills the
 * stateful-set parts of the spec. These are the replica count, pod management policy, service
 * fields, volume claim templates parsed from JSON, revision history and update strategy. The built
 * object is returned only when HasValues finds something to emit, and HasValues adds the update
 * strategy to whatever the base class counts.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Octopus.Kubernetes.TypeConverters;

namespace Octopus.Kubernetes.Resources.Deployment;

internal class StatefulSet : CommonBase<StatefulSetSpec, StatefulSet>
{
    public string Kind => "StatefulSet";

    public override StatefulSetSpec Spec { get; set; }

    public static StatefulSet BuildStatefulSet(
        string resourceName,
        string replicas,
        string revisionHistoryLimit,
        string podManagementPolicy,
        string serviceType,
        string managedServiceName,
        string serviceName,
        string persistentVolumeClaims,
        string dnsPolicy,
        string dnsConfigNameservers,
        string dnsConfigSearches,
        string dnsConfigOptions,
        string hostnetwork,
        string terminationGracePeriodSeconds,
        string deploymentStyle,
        string partition,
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
        Dictionary<string, string> matchLabels = null)
    {
        var statefulSet = BuildResource(
            resourceName,
            dnsPolicy,
            dnsConfigNameservers,
            dnsConfigSearches,
            dnsConfigOptions,
            hostnetwork,
            terminationGracePeriodSeconds,
            containers,
            readinessGates,
            volumes,
            fsGroup,
            runAsGroup,
            runAsUser,
            runAsNonRoot,
            seLinuxLevel,
            seLinuxRole,
            seLinuxType,
            seLinuxUser,
            supplementalGroups,
            sysctls,
            resourceAnnotations,
            podAnnotations,
            podAffinity,
            podAntiAffinity,
            nodeAffinity,
            tolerations,
            nodeSelectors,
            podServiceAccountName,
            restartPolicy,
            priorityClassName,
            hostAliases,
            labels,
            matchLabels);

        // Everything below writes into the spec that BuildResource created, so a missing spec
        // stops the build here instead of failing later with a null reference.
        if (statefulSet.Spec == null) throw new InvalidOperationException("deployment.Spec is null");
        statefulSet.Spec.Replicas = replicas;
        statefulSet.Spec.PodManagementPolicy = podManagementPolicy;
        statefulSet.Spec.ServiceName = serviceName;
        statefulSet.Spec.ServiceType = serviceType;
        statefulSet.Spec.ManagedServiceName = managedServiceName;
        // The claims text goes through GetJsonArray before Newtonsoft.Json reads it as a list of
        // PersistentVolumeClaim.
        statefulSet.Spec.VolumeClaimTemplates = JsonConvert.DeserializeObject<List<PersistentVolumeClaim>>(persistentVolumeClaims.GetJsonArray());
        statefulSet.Spec.RevisionHistoryLimit = revisionHistoryLimit;
        // Type takes deploymentStyle only when it equals "RollingUpdate" or "OnDelete" exactly,
        // case included; anything else leaves Type null. The partition is kept only for
        // "RollingUpdate". For example, "OnDelete" with partition "2" gives Type "OnDelete" and no
        // rolling-update block, while "rollingupdate" gives neither.
        statefulSet.Spec.UpdateStrategy = new StatefulSetUpdateStrategy
        {
            Type = new [] { "RollingUpdate", "OnDelete" }.FirstOrDefault(style => style == deploymentStyle),
            RollingUpdate = "RollingUpdate" == deploymentStyle ? new RollingUpdateStatefulSetStrategy { Partition = partition } : null
        };

        // A null return lets the caller skip the resource when no setting produced a value.
        return statefulSet.HasValues() ? statefulSet : null;
    }

    public override bool HasValues()
    {
        if (base.HasValues()) return true;

        // UpdateStrategy reads as null unless its type or partition has a value, so a strategy
        // with nothing set does not count here.
        return Spec?.UpdateStrategy != null;
    }
}
