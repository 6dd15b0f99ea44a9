/*
 * Records which change request gates a server task, keeps the last fetched copy of that change,
 * and counts failed attempts to refresh it. UpdateCachedChange replaces the copy and resets the
 * count, TrackFailedCacheUpdate adds one to it, and Complete marks the approval finished; no
 * member here sets IsComplete back to false.
 */
using System;
using Octopus.Data.Model;
using Octopus.Server.MessageContracts.Features.Approvals;
using Octopus.Server.MessageContracts.Features.ServerTasks;
using Octopus.Server.MessageContracts.Features.Spaces;

namespace Octopus.Core.Model.ServerTaskApproval
{
    /// <summary>
    /// Links a server task to the change request that gates it, with a cached copy of the change
    /// that the approval updaters refresh until the approval is complete.
    /// </summary>
    public class ServerTaskApproval : IId<ServerTaskApprovalId>
    {
        public ServerTaskApproval(ServerTaskApprovalId id,
            ServerTaskId serverTaskId,
            string approvalId,
            SpaceId spaceId,
            ApprovalProviderId approvalProviderId,
            string? connectionId,
            Change change)
        {
            Id = id;
            ServerTaskId = serverTaskId;
            ApprovalId = approvalId;
            SpaceId = spaceId;
            ApprovalProviderId = approvalProviderId;
            ConnectionId = connectionId;
            Change = change;
        }

        public ServerTaskApprovalId Id { get; }
        public ServerTaskId ServerTaskId { get; }
        public string ApprovalId { get; }
        public SpaceId SpaceId { get; }
        public ApprovalProviderId ApprovalProviderId { get; }
        public string? ConnectionId { get; }
        public Change Change { get; private set; }
        /// <summary>
        /// Reads the description of the cached change, so it follows each call to
        /// UpdateCachedChange.
        /// </summary>
        public string ApprovalSummary => Change.Description;
        public DateTimeOffset? LastModifiedTime { get; set; }
        public bool IsComplete { get; private set; }
        /// <summary>
        /// Counts failed refreshes since the last successful one; three failures in a row give 3,
        /// and the next UpdateCachedChange sets it back to 0.
        /// </summary>
        public int FailedCacheUpdateCount { get; private set; }

        public void Complete()
        {
            IsComplete = true;
        }

        public void TrackFailedCacheUpdate()
        {
            FailedCacheUpdateCount++;
        }

        public void UpdateCachedChange(Change change)
        {
            Change = change;
            FailedCacheUpdateCount = 0;
        }
    }
}
