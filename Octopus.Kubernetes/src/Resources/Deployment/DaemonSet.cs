/*
 * Builds a DaemonSet by reusing the shared pod-template builder and then filling in DaemonSet-only
 * spec fields. BuildDaemonSet passes the shared arguments straight to BuildResource, then sets
 * MinReadySeconds, RevisionHistoryLimit and an update strategy on the returned spec. It returns
 * null instead of a resource when HasValues finds nothing set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Octopus.Kubernetes.TypeConverters;

namespace Octopus.Kubernetes.Resources.Deployment
{
    internal class DaemonSet : CommonBase<DaemonSetSpec, DaemonSet>
    {
        public string Kind => "DaemonSet";

        public override DaemonSetSpec Spec { get; set; }

        public static DaemonSet BuildDaemonSet(
            string resourceName,
            string replicas,
            string revisionHistoryLimit,
            string minReadySeconds,
            string dnsPolicy,
            string dnsConfigNameservers,
            string dnsConfigSearches,
            string dnsConfigOptions,
            string hostnetwork,
            string terminationGracePeriodSeconds,
            string deploymentStyle,
            string maxUnavailable,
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
            var resource = BuildResource(resourceName,
                dnsPolicy,
                dnsConfigNameservers,
                dnsConfigSearches,
                dnsConfigOptions,
                hostnetwork,
                terminationGracePeriodSeconds, containers,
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

            // Guards the dereferences below with a clear message.
            if (resource.Spec is null) throw new InvalidOperationException("resource.Spec is null");
            
            resource.Spec!.MinReadySeconds = minReadySeconds;
            resource.Spec.RevisionHistoryLimit = revisionHistoryLimit;
            // Type keeps deploymentStyle only on an exact, case-sensitive match. For example,
            // "rollingupdate" gives a null Type and no RollingUpdate block; the strategy then has
            // no values, and the Spec.UpdateStrategy getter returns null.
            resource.Spec.UpdateStrategy = new DaemonSetUpdateStrategy
            {
                Type = new[] { "RollingUpdate", "OnDelete" }.FirstOrDefault(style => style == deploymentStyle),
                RollingUpdate = "RollingUpdate" == deploymentStyle ? new RollingUpdateDaemonSet { 
                    MaxUnavailable = maxUnavailable
                } : null
            };
            
            // Discards a DaemonSet with nothing set, so callers receive null rather than an empty
            // resource.
            return resource.HasValues() ? resource : null;
        }
        
        /// <summary>
        /// UpdateStrategy reads as null when the strategy is empty, so only a strategy with a Type
        /// or a RollingUpdate block counts here.
        /// </summary>
        public override bool HasValues()
        {
            return base.HasValues() || Spec?.UpdateStrategy != null || Spec?.MinReadySeconds != null;
        }
    }
}
