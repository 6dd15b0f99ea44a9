using System.Collections.Generic;
using System.Linq;
using NodaTime;
using Octopus.Core.Features.Kubernetes;
using Octopus.Observability.Models;

namespace Octopus.Observability.Features.LiveStatus
{
    /// <summary>
    /// Reduces deployment and health/sync status codes into a single application instance live status
    /// using a precedence rule: the most severe status across all resources wins.
    /// </summary>
    public static class LiveStatusReducer
    {
        /// <summary>
        /// This field is not read in this class. The stale check is delegated to
        /// StaleResourceCalculator.
        /// </summary>
        static readonly Duration StaleThreshold = Duration.FromMinutes(5);

        // Most severe first. First() stops as soon as one match is found.
        static readonly ApplicationInstanceLiveStatus[] StatusPrecedence =
        [
            ApplicationInstanceLiveStatus.Unknown,
            ApplicationInstanceLiveStatus.OutOfSync,
            ApplicationInstanceLiveStatus.Missing,
            ApplicationInstanceLiveStatus.Stale,
            ApplicationInstanceLiveStatus.Degraded,
            ApplicationInstanceLiveStatus.Progressing,
            ApplicationInstanceLiveStatus.Healthy,
        ];

        /// <summary>
        /// Several health codes collapse to Healthy. For example, Suspended and Degraded together
        /// reduce to Degraded.
        /// </summary>
        static readonly Dictionary<HealthStatusCode, ApplicationInstanceLiveStatus> ResourceHealthToApplicationMapping = new()
        {
            { HealthStatusCode.Unknown, ApplicationInstanceLiveStatus.Unknown },
            { HealthStatusCode.Missing, ApplicationInstanceLiveStatus.Missing },
            { HealthStatusCode.Degraded, ApplicationInstanceLiveStatus.Degraded },
            { HealthStatusCode.Progressing, ApplicationInstanceLiveStatus.Progressing },
            { HealthStatusCode.Healthy, ApplicationInstanceLiveStatus.Healthy },
            { HealthStatusCode.Suspended, ApplicationInstanceLiveStatus.Healthy },
            { HealthStatusCode.NotApplicable, ApplicationInstanceLiveStatus.Healthy },
        };

        static readonly Dictionary<SyncStatusCode, ApplicationInstanceLiveStatus> ResourceSyncToApplicationMapping = new()
        {
            { SyncStatusCode.Unknown, ApplicationInstanceLiveStatus.Unknown },
            { SyncStatusCode.OutOfSync, ApplicationInstanceLiveStatus.OutOfSync },
            { SyncStatusCode.GitDrift, ApplicationInstanceLiveStatus.OutOfSync },
            { SyncStatusCode.InSync, ApplicationInstanceLiveStatus.Healthy },
        };

        /// <summary>
        /// Calculates the overall health status based solely on deployment status and resource health status codes.
        /// Delegates to <see cref="CalculateCombinedStatus(ApplicationInstanceDeploymentStatus, IReadOnlySet{HealthStatusCode}, IReadOnlySet{SyncStatusCode}, Instant, Instant?)"/>
        /// with an empty set of sync status codes.
        /// </summary>
        public static ApplicationInstanceLiveStatus CalculateHealthStatus(ApplicationInstanceDeploymentStatus deploymentStatus, IReadOnlySet<HealthStatusCode> healthStatusCodes, Instant now, Instant? lastUpdated)
        {
            // With an empty sync set, only health codes decide the result, so OutOfSync can never
            // be returned here.
            return CalculateCombinedStatus(deploymentStatus, healthStatusCodes, new HashSet<SyncStatusCode>(), now, lastUpdated);
        }

        /// <summary>
        /// Calculates the overall instance status by combining deployment status with both health and sync status codes.
        /// If the deployment is Waiting or Unavailable, that status is returned immediately.
        /// Otherwise, Stale is returned if the resource data is stale.
        /// Otherwise, the most severe live status is returned based on the resources present from both health and sync status codes,
        /// or Unknown if there are none.
        /// </summary>
        public static ApplicationInstanceLiveStatus CalculateCombinedStatus(ApplicationInstanceDeploymentStatus deploymentStatus, IReadOnlySet<HealthStatusCode> healthStatusCodes, IReadOnlySet<SyncStatusCode> syncStatusCodes, Instant now, Instant? lastUpdated)
        {
            switch (deploymentStatus)
            {
                case ApplicationInstanceDeploymentStatus.Waiting:
                    return ApplicationInstanceLiveStatus.Waiting;

                case ApplicationInstanceDeploymentStatus.Unavailable:
                    return ApplicationInstanceLiveStatus.Unavailable;

                case ApplicationInstanceDeploymentStatus.Live:
                // Any deployment status other than Waiting or Unavailable is treated as Live.
                default:
                    // Staleness is checked before any resource codes, so stale data reports Stale
                    // even when a resource is OutOfSync or Unknown.
                    if (StaleResourceCalculator.IsStaleResource(now, lastUpdated))
                        return ApplicationInstanceLiveStatus.Stale;

                    // The indexer throws KeyNotFoundException for a health code missing from
                    // ResourceHealthToApplicationMapping. Suspended and NotApplicable count as
                    // Healthy.
                    var health = healthStatusCodes.Distinct().Select(s => ResourceHealthToApplicationMapping[s]);
                    // NotApplicable is filtered out because ResourceSyncToApplicationMapping has
                    // no entry for it, so the indexer would throw. Any other sync code without a
                    // mapping throws KeyNotFoundException.
                    var sync = syncStatusCodes.Where(c => c != SyncStatusCode.NotApplicable).Distinct().Select(s => ResourceSyncToApplicationMapping[s]);

                    List<ApplicationInstanceLiveStatus> combined = [];
                    combined.AddRange(health);
                    combined.AddRange(sync);
                    var statuses = combined.ToArray();

                    // No health codes and no non-NotApplicable sync codes means there is no data
                    // to reduce, so the result is Unknown.
                    if (statuses.Length == 0)
                        return ApplicationInstanceLiveStatus.Unknown;

                    // Intersect keeps the order of StatusPrecedence, so First() returns the most
                    // severe status that is present. Statuses not in the precedence list, such as
                    // Waiting or Unavailable, are dropped. Because statuses is non-empty and every
                    // mapped value is in the list, First() cannot throw here.
                    return StatusPrecedence.Intersect(statuses).First();
            }
        }
    }
}
