/*
 * Converts a ServiceNow change response and its link into the server's Change model. ToChange
 * copies the sys id, number, description, active flag and link. It turns planned start and end
 * into DateTimeOffset values with a zero offset when present, otherwise null. It derives the
 * approval state from the change's state display value through MapState.
 */
using System;
using Octopus.Core.Model.ServerTaskApproval;
using Octopus.Server.Extensibility.ServiceNowIntegration.Client.Model;

namespace Octopus.Server.Extensibility.ServiceNowIntegration.Mapper;

internal static class ChangeWithLinkExtensionMethods
{
    public static Change ToChange(this ChangeWithLink source)
    {
        var changeLink = source.ServiceNowChangeResponsePayload;
        return new Change(changeLink.SysId.Value!, changeLink.ChangeNumber, changeLink.ShortDescription.Value!, MapState(changeLink.ChangeStateDisplayValue),  changeLink.Active.Value!, source.ChangeLink)
        {
            PlannedStart = changeLink.PlannedStart?.Value is not null ?  new DateTimeOffset(changeLink.PlannedStart.Value.Value, TimeSpan.Zero) : null,
            PlannedEnd = changeLink.PlannedEnd?.Value is not null ? new DateTimeOffset(changeLink.PlannedEnd.Value.Value, TimeSpan.Zero) : null,
            Type = changeLink.Type?.Value
        };
    }
    
    /// <summary>
    /// A null state counts as approved. For example, "Assess" gives AwaitingApproval and "Canceled"
    /// gives Approved. Any value in neither list, such as "Draft", falls to Rejected. Matching uses
    /// exact, case-sensitive string equality.
    /// </summary>
    private static ChangeRequestApprovalState MapState(string? state)
    {
        return state switch
        {
            null => ChangeRequestApprovalState.Approved,
            _ when PostApprovalStates.Contains(state) => ChangeRequestApprovalState.Approved,
            _ when ApprovalState.Contains(state) => ChangeRequestApprovalState.AwaitingApproval,
            _ => ChangeRequestApprovalState.Rejected
        };
    }

    /// <summary>
    /// States reached after approval (a change is implemented once approved); canceled still maps to approved.
    /// </summary>
    static readonly string[] PostApprovalStates =
    [
        "Implement",
        "Review",
        "Closed",
        "Canceled"
    ];

    /// <summary>
    /// The states before Implement, in which a change awaits approval.
    /// </summary>
    static readonly string[] ApprovalState =
    [
        "New",
        "Assess",
        "Authorize",
        "Scheduled"
    ];
}
