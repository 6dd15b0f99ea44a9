/*
 * One user's decision, approve or reject, on a server task approval. Every value comes from the
 * constructor and is get-only, so a record never changes once made.
 */
using Octopus.Data.Model;
using Octopus.Server.MessageContracts.Features.Approvals;

namespace Octopus.Core.Model.Approvals
{
    /// <summary>
    /// One user's decision on a server task approval.
    /// </summary>
    public class Approval : IId<ApprovalId>
    {
        public Approval(ApprovalId id, ServerTaskApprovalId serverTaskApprovalId, ApprovalStatusType status, string userId)
        {
            Id = id;
            ServerTaskApprovalId = serverTaskApprovalId;
            Status = status;
            UserId = userId;
        }

        public ApprovalId Id { get; }
        public ServerTaskApprovalId ServerTaskApprovalId { get; }
        public ApprovalStatusType Status { get; }
        public string UserId { get; }
    }
}
