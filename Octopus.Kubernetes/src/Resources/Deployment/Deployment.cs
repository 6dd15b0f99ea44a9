/*
 * Builds a Kubernetes Deployment model from flat string inputs, mostly taken as entered. The
 * inherited BuildResource fills the shared pod and metadata parts, and then this method sets the
 * Deployment-only spec fields and the rollout strategy on the spec it produced. The overridden
 * HasValues decides whether anything meaningful was set, and BuildDeployment returns null instead
 * of an empty resource when nothing was.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Octopus.CoreUtilities.Extensions;
using Octopus.Kubernetes.TypeConverters;

namespace Octopus.Kubernetes.Resources.Deployment
{
    class Deployment : CommonBase<DeploymentSpec, Deployment>
    {
        public string Kind => "Deployment";

        public override DeploymentSpec? Spec { get; set; }

        public static Deployment? BuildDeployment(string resourceName, string replicas, string revisionHistoryLimit, string paused, string progressDeadlineSeconds,
            string? dnsPolicy, string? dnsConfigNameservers, string? dnsConfigSearches, string? dnsConfigOptions, string? hostnetwork, string? terminationGracePeriodSeconds,
            string deploymentStyle, string maxSurge, string maxUnavailable,
            string containers, string? readinessGates, string? volumes,
            string? fsGroup, string? runAsGroup,
            string? runAsUser, string? runAsNonRoot,
            string? seLinuxLevel, string? seLinuxRole, string? seLinuxType, string? seLinuxUser,
            string? supplementalGroups, string? sysctls, string? resourceAnnotations, string? podAnnotations, string? podAffinity, string? podAntiAffinity, string? nodeAffinity, string? tolerations, string? nodeSelectors,
            string? podServiceAccountName, string? restartPolicy, string? priorityClassName, string? hostAliases, StringDictionary? labels = null, Dictionary<string, string>? matchLabels = null)
        {
            var deployment = BuildResource(resourceName, dnsPolicy, dnsConfigNameservers, dnsConfigSearches, dnsConfigOptions, hostnetwork, terminationGracePeriodSeconds,
                containers, readinessGates, volumes,
                fsGroup, runAsGroup,
                runAsUser, runAsNonRoot,
                seLinuxLevel, seLinuxRole, seLinuxType, seLinuxUser,
                supplementalGroups, sysctls, resourceAnnotations, podAnnotations, podAffinity, podAntiAffinity, nodeAffinity, tolerations, nodeSelectors, podServiceAccountName, restartPolicy, priorityClassName, hostAliases, labels, matchLabels);

            // The spec fields below are assigned straight onto Spec, so a builder that produced no
            // spec would otherwise surface as a NullReferenceException instead of this clearer
            // error.
            if (deployment.Spec == null)
            {
                throw new InvalidOperationException("deployment.Spec is null");
            }

            deployment.Spec.Paused = paused;
            deployment.Spec.Replicas = replicas;
            deployment.Spec.ProgressDeadlineSeconds = progressDeadlineSeconds;
            deployment.Spec.RevisionHistoryLimit = revisionHistoryLimit;
            // The type match is exact and case-sensitive, so "Recreate" is kept but "recreate" or
            // an empty string leaves Type null. Surge and unavailable limits are attached only for
            // "RollingUpdate"; with "Recreate" they are dropped. A strategy with no type and no
            // rolling values reads back as null through DeploymentSpec.Strategy.
            deployment.Spec.Strategy = new DeploymentStrategy()
            {
                Type = new[] { "RollingUpdate", "Recreate" }.FirstOrDefault(style => style == deploymentStyle),
                RollingUpdate = "RollingUpdate" != deploymentStyle
                    ? null
                    : new RollingUpdateDeployment() { MaxSurge = maxSurge, MaxUnavailable = maxUnavailable }
            };

            // Callers must handle a null result, which means the inputs set nothing counted by
            // HasValues.
            return deployment.HasValues() ? deployment : null;
        }

        public override bool HasValues()
        {
            // Replicas, Paused and RevisionHistoryLimit are not checked here. Strategy is read
            // through its getter, so an empty strategy object does not count.
            return base.HasValues() || Spec?.ProgressDeadlineSeconds != null || Spec?.Strategy != null;
        }
    }
}
