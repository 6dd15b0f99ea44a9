/*
 * Builds a Kubernetes Job model from flat string inputs. The inherited BuildResource fills the
 * shared pod and metadata parts. Job then takes the batch API version, and the Job-only spec
 * fields are set as raw strings. BuildJob returns null instead of an empty resource when HasValues
 * finds nothing set.
 */
using System;
using System.Collections.Generic;
using Octopus.CoreUtilities.Extensions;
using Octopus.Kubernetes.Resources.Deployment;
using Octopus.Kubernetes.TypeConverters;

namespace Octopus.Kubernetes.Resources.Job
{
    class Job : CommonBase<JobSpec, Job>
    {
        public string Kind => "Job";

        public override JobSpec? Spec { get; set; }

        public static Job? BuildJob(string resourceName, string completions, string parallelism, string backoffLimit,
            string activeDeadlineSeconds,
            string? ttlSecondsAfterFinished, string? dnsPolicy, string? dnsConfigNameservers, string? dnsConfigSearches, string? dnsConfigOptions, string? hostnetwork, string? terminationGracePeriodSeconds,
            string maxSurge, string maxUnavailable,
            string containers, string? readinessGates, string? volumes,
            string? fsGroup, string? runAsGroup,
            string? runAsUser, string? runAsNonRoot,
            string? seLinuxLevel, string? seLinuxRole, string? seLinuxType, string? seLinuxUser,
            string? supplementalGroups, string? sysctls, string? resourceAnnotations, string? podAnnotations, string? podAffinity, string? podAntiAffinity, string? nodeAffinity,
            string? tolerations, string? nodeSelectors,
            string? podServiceAccountName, string? restartPolicy, string? priorityClassName, string? hostAliases, StringDictionary? labels = null, Dictionary<string, string>? matchLabels = null)
        {
            var job = BuildResource(resourceName, dnsPolicy, dnsConfigNameservers, dnsConfigSearches, dnsConfigOptions, hostnetwork, terminationGracePeriodSeconds,
                containers, readinessGates, volumes,
                fsGroup, runAsGroup,
                runAsUser, runAsNonRoot,
                seLinuxLevel, seLinuxRole, seLinuxType, seLinuxUser,
                supplementalGroups, sysctls, resourceAnnotations, podAnnotations, podAffinity, podAntiAffinity, nodeAffinity, tolerations, nodeSelectors, podServiceAccountName, restartPolicy, priorityClassName, hostAliases, labels, matchLabels);

            // The spec fields below are assigned straight onto Spec, so this guard turns a missing
            // spec into an explicit error instead of a NullReferenceException.
            if (job.Spec == null)
            {
                throw new InvalidOperationException("deployment.Spec is null");
            }

            // Set after the shared builder runs, so it replaces any API version BuildResource
            // assigned.
            job.ApiVersion = "batch/v1";

            // Stored untrimmed; JobSpec trims on read, and its validity flags are checked
            // separately.
            job.Spec.Completions = completions;
            job.Spec.Parallelism = parallelism;
            job.Spec.BackoffLimit = backoffLimit;
            job.Spec.ActiveDeadlineSeconds = activeDeadlineSeconds;
            // This input is nullable, and a null or blank value reads back as null.
            job.Spec.TtlSecondsAfterFinished = ttlSecondsAfterFinished;

            // Job does not override HasValues, so only the inherited check decides whether the job
            // is returned.
            return job.HasValues() ? job : null;
        }
    }
}
