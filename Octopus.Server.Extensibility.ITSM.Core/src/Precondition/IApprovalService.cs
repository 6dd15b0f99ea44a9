/*
 * Checks asynchronously whether a server task is approved and returns the detailed
 * ApprovalCheckResult.
 */
using Octopus.Server.MessageContracts.Features.ServerTasks;

namespace Octopus.Server.Extensibility.ITSM.Core.Precondition;


public interface IApprovalService
{
    Task<ApprovalCheckResult> IsApproved(ServerTaskId serverTaskId, CancellationToken ctx);
}
