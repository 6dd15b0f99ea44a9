using System;
using Octopus.Core.Model.ServerTaskApproval;
using Octopus.Server.Extensibility.JiraServiceManagementIntegration.Client.Model;

namespace Octopus.Server.Extensibility.JiraServiceManagementIntegration.Mapper;

internal static class JsmChangeResponsePayloadExtensionMethods
{
    public static Change ToChange(this JsmChangeResponsePayload source)
    {
        // The issue id becomes the change id and the issue key becomes its visible number.
        string id = source.IssueId;
        string number = source.IssueKey;
        var summary = source.GetRequestedFieldByFieldId<string>("summary") ?? string.Empty;
        var state = MapState(source.CurrentStatus);
        // Every mapped change is treated as open; its state carries the approval result.
        var open = true;

        // Prefers the web link over the self link. If both are missing, the Uri constructor
        // throws.
        var link = source.Links?.Web ?? source.Links?.Self;

        return new Change(id, number, summary, state, open, new Uri(link!))
        {
            Type = source.RequestTypeId,
            PlannedStart = source.GetRequestedFieldByLabel<DateTimeOffset?>("Planned start"),
            PlannedEnd = source.GetRequestedFieldByLabel<DateTimeOffset?>("Planned end")
        };
    }

    /// <summary>
    /// Maps a status category to an approval state: "new" is pending, "done" is closed, and
    /// otherwise only "Implementing" counts as approved.
    /// </summary>
    private static ChangeRequestApprovalState MapState(CurrentStatus? status)
    {
        // Possible statuses are:
        // new, pending-approval, resolved, denied, cancelled, canceled, implementing, closed
        // categories are "undefined", "done", "new"
        if (status is null)
        {
            // With no status, the change is treated as pending.
            return ChangeRequestApprovalState.Pending;
        }

        var statusCategory = status.StatusCategory;
        if (statusCategory.Equals("new", StringComparison.InvariantCultureIgnoreCase))
        {
            return ChangeRequestApprovalState.Pending;
        }

        if (statusCategory.Equals("done", StringComparison.InvariantCultureIgnoreCase))
        {
            return ChangeRequestApprovalState.Closed;
        }

        //if a status is not in the above list, then we need to check the status directly.
        if (status.Status is null)
        {
            return ChangeRequestApprovalState.Pending;
        }

        if (status.Status.Equals("Implementing", StringComparison.InvariantCultureIgnoreCase))
        {
            return ChangeRequestApprovalState.Approved;
        }

        return ChangeRequestApprovalState.Pending;
    }
}
