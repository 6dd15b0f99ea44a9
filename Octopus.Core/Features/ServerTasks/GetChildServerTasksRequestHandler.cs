/*
 * Lists the server tasks whose parent is the given task, earliest queue time first, mapped to
 * resources.
 */
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Octopus.Core.Model.ServerTasks;
using Octopus.Core.Persistence;
using Octopus.Server.Extensibility.Mediator;
using Octopus.Server.MessageContracts.Features.ServerTasks;

namespace Octopus.Core.Features.ServerTasks;

/// <summary>
/// The store is queried synchronously and the result is wrapped in a completed task, so the
/// cancellation token is never checked.
/// </summary>
public class GetChildServerTasksRequestHandler(IReadOnlyDocumentStore<ServerTask, string> serverTasks) : IHandleRequest<GetChildServerTasksRequest, GetChildServerTasksResponse>
{
    /// <summary>
    /// A task with no children gives an empty list.
    /// </summary>
    public Task<GetChildServerTasksResponse> Handle(GetChildServerTasksRequest request, CancellationToken cancellationToken)
        => Task.FromResult(new GetChildServerTasksResponse(serverTasks.Query()
            .Where(t => t.ParentServerTaskId == request.ParentServerTaskId)
            .OrderBy(t => t.QueueTime)
            .Select(t => t.ToResource())
            .ToList()));
}
