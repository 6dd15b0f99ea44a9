/*
 * The two possible decisions; Approved is zero, the default value.
 */
namespace Octopus.Core.Model.Approvals
{
    public enum ApprovalStatusType
    {
        Approved,
        Rejected
    }
}
