namespace Octopus.Core.Model.ServerTaskApproval
{
    /// <summary>
    /// Approval state of a change request, as the providers' mappers report it.
    /// </summary>
    public enum ChangeRequestApprovalState
    {
        None,
        AwaitingApproval,
        Pending,
        Approved,
        Rejected,
        Closed
    }
}
