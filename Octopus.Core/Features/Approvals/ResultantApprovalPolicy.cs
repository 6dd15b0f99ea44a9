/*
 * Holds the settled approval rule for one project and environment, set once through the
 * constructor and read through get-only properties.
 */
using System.Collections.Generic;

namespace Octopus.Core.Features.Approvals
{
    /// <summary>
    /// The approval policy that applies to one project and environment.
    /// </summary>
    public class ResultantApprovalPolicy
    {
        /// <summary>
        /// Values are stored as given, with no checks. For example, a minimum of 3 with one team
        /// and no users is accepted.
        /// </summary>
        public ResultantApprovalPolicy(string? id, int minimumApproversRequired, IReadOnlyList<string> approvingTeamIds, IReadOnlyList<string> approvingUserIds)
        {
            Id = id;
            MinimumApproversRequired = minimumApproversRequired;
            ApprovingTeamIds = approvingTeamIds;
            ApprovingUserIds = approvingUserIds;
        }

        /// <summary>
        /// Nullable: a resolved policy may have no id of its own.
        /// </summary>
        public string? Id { get; }
        public int MinimumApproversRequired { get; }
        public IReadOnlyList<string> ApprovingTeamIds { get; }
        public IReadOnlyList<string> ApprovingUserIds { get; }
    }
}
