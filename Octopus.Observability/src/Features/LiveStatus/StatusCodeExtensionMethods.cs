/*
 * Converts Kubernetes health and sync status codes from the message-contract enums into the model
 * enums, mapping each member to the one of the same name. Any value without a case, such as an
 * integer cast outside the defined members, throws ArgumentOutOfRangeException carrying that value
 * instead of being mapped silently.
 */
using System;
using Octopus.Observability.MessageContracts.Features.Kubernetes;
using Octopus.Observability.Models;

namespace Octopus.Observability.Features.LiveStatus
{
    internal static class StatusCodeExtensionMethods
    {
        public static HealthStatusCode ToHealthStatusCode(this StatusCodeResource code)
        {
            return code switch
            {
                StatusCodeResource.Unknown => HealthStatusCode.Unknown,
                StatusCodeResource.Degraded => HealthStatusCode.Degraded,
                StatusCodeResource.Missing => HealthStatusCode.Missing,
                StatusCodeResource.Suspended => HealthStatusCode.Suspended,
                StatusCodeResource.Progressing => HealthStatusCode.Progressing,
                StatusCodeResource.Healthy => HealthStatusCode.Healthy,
                StatusCodeResource.NotApplicable => HealthStatusCode.NotApplicable,
                _ => throw new ArgumentOutOfRangeException(nameof(code), code, null)
            };
        }

        /// <summary>
        /// Only four sync codes map from the contract. Model values such as Waiting and Unavailable
        /// are never produced here; SyncStatusReducer derives them from the deployment status.
        /// </summary>
        public static SyncStatusCode ToSyncStatusCode(this SyncStatusCodeResource code)
        {
            return code switch
            {
                SyncStatusCodeResource.Unknown => SyncStatusCode.Unknown,
                SyncStatusCodeResource.InSync => SyncStatusCode.InSync,
                SyncStatusCodeResource.NotApplicable => SyncStatusCode.NotApplicable,
                SyncStatusCodeResource.OutOfSync => SyncStatusCode.OutOfSync,
                _ => throw new ArgumentOutOfRangeException(nameof(code), code, null)
            };
        }
    }
}
