/*
 * Immutable result of an approval check: the action to take, the linked change request and the
 * metadata describing its approval state.
 */
using Octopus.Core.Model.ServerTaskApproval;

namespace Octopus.Server.Extensibility.ITSM.Core.Precondition;

public class ApprovalCheckResult
{
    public ApprovalCheckResult(CanDeployResponseAction action, Change change, CanDeployResultMetadata metadata)
    {
        Action = action;
        Change = change;
        Metadata = metadata;
    }

    public CanDeployResponseAction Action { get; }
    public Change Change { get; }
    public CanDeployResultMetadata Metadata { get; }
}
