/*
 * Pairs a change request's approval state with its schedule outcome. Built by calculators and
 * carried by CanDeployResult and ApprovalCheckResult.
 */
using Octopus.Core.Model.ServerTaskApproval;

namespace Octopus.Server.Extensibility.ITSM.Core.Precondition;

public class CanDeployResultMetadata
{
    public CanDeployResultMetadata(ChangeRequestApprovalState approval, ChangeRequestScheduleOutcome scheduleOutcome)
    {
        Approval = approval;
        ScheduleOutcome = scheduleOutcome;
    }

    public ChangeRequestApprovalState Approval { get; }
    public ChangeRequestScheduleOutcome ScheduleOutcome { get; }
}
