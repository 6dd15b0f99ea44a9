/*
 * Creates the approvals change request for a context, always with type normal and the context's
 * server task id, which also determines the change number.
 */
using System.Threading.Tasks;
using Octopus.Server.Extensibility.ITSM.Core;
using Octopus.Server.Extensibility.OctopusApprovals.Model;

namespace Octopus.Server.Extensibility.OctopusApprovals.Precondition;

public class OctopusApprovalsChangeRequestFactory : IChangeRequestFactory<OctopusApprovalsCreateChangeRequest, OctopusApprovalsContext>
{
    public async Task<OctopusApprovalsCreateChangeRequest> Create(string title, OctopusApprovalsContext context, CancellationToken ctx)
    {
        // The already-completed await keeps the async signature without doing any asynchronous
        // work.
        await Task.CompletedTask;
        return new(title, "normal", context.ServerTaskId);
    }
}
