/*
 * A named approval policy: how many approvers are required and which teams and users may approve.
 */
using System.Collections.Generic;
using Octopus.Core.Features.Approvals;
using Octopus.Data.Model;

namespace Octopus.Core.Model.ApprovalPolicy
{
    /// <summary>
    /// Who may approve a change-controlled execution, and how many approvals it needs.
    /// </summary>
    public class ApprovalPolicy : IId<ApprovalPolicyId>, INamed
    {
        public ApprovalPolicy(ApprovalPolicyId id, string name, int minimumApproversRequired)
        {
            Id = id;
            Name = name;
            MinimumApproversRequired = minimumApproversRequired;
        }

        public ApprovalPolicyId Id { get; }
        public string Name { get; }
        /// <summary>
        /// The constructor accepts any integer here; no range is checked.
        /// </summary>
        public int MinimumApproversRequired { get; }
        public List<string> ApprovingTeamIds { get; set; } = new();
        public List<string> ApprovingUserIds { get; set; } = new();

        /// <summary>
        /// Passes the id's string value, the count and both list objects as they stand at the call.
        /// </summary>
        public ResultantApprovalPolicy ToResultantApprovalPolicy()
            => new(Id.Value, MinimumApproversRequired, ApprovingTeamIds, ApprovingUserIds);
    }
}
