/*
 * Collapses the sync statuses of many resources into one status for an application instance,
 * letting the deployment status override them.
 */
using System.Collections.Generic;
using System.Linq;
using Octopus.Observability.Models;

namespace Octopus.Observability.Features.LiveStatus
{
    public static class SyncStatusReducer
    {
        /// <summary>
        /// Ordered from worst to best; the reduced status is the earliest entry here that appears
        /// among the inputs.
        /// </summary>
        private static readonly SyncStatusCode[] SyncStatusPrecedence =
        [
            SyncStatusCode.Unknown,
            SyncStatusCode.OutOfSync,
            SyncStatusCode.GitDrift,
            SyncStatusCode.InSync
        ];

        /// <summary>
        /// Assumes a Live deployment, so the result depends only on the resource statuses.
        /// </summary>
        public static SyncStatusCode Reduce(IEnumerable<SyncStatusCode> statuses) =>
            Reduce(ApplicationInstanceDeploymentStatus.Live, statuses);

        /// <summary>
        /// A Waiting or Unavailable deployment returns that state and ignores the statuses.
        /// Otherwise NotApplicable is dropped: [InSync, OutOfSync, NotApplicable] reduces to
        /// OutOfSync, while an empty list or one holding only NotApplicable gives Unknown.
        /// </summary>
        public static SyncStatusCode Reduce(ApplicationInstanceDeploymentStatus deploymentStatus, IEnumerable<SyncStatusCode> statuses)
        {
            return deploymentStatus switch
            {
                ApplicationInstanceDeploymentStatus.Waiting => SyncStatusCode.Waiting,
                ApplicationInstanceDeploymentStatus.Unavailable => SyncStatusCode.Unavailable,
                _ =>
                    // Reduce multiple sync statuses to a single "reduced" status, reflecting the worst case.
                    statuses.Where(s => s != SyncStatusCode.NotApplicable)
                        .Distinct()
                        .ToArray() is {Length: > 0} calculatedStatuses
                        ? SyncStatusPrecedence.Intersect(calculatedStatuses).First()
                        : SyncStatusCode.Unknown
            };
        }
    }
}
