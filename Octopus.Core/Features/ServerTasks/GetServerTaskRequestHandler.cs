/*
 * Returns one server task, loaded by its id, as its message-contract resource.
 */
using System.Threading;
using System.Threading.Tasks;
using Octopus.Core.Model.ServerTasks;
using Octopus.Core.Persistence;
using Octopus.Server.Extensibility.Mediator;
using Octopus.Server.MessageContracts.Features.ServerTasks;

namespace Octopus.Core.Features.ServerTasks;

public class GetServerTaskRequestHandler(IReadOnlyDocumentStore<ServerTask, string> serverTasks) : IHandleRequest<GetServerTaskRequest, GetServerTaskResponse>
{
    /// <summary>
    /// The id's string value is the store key, and ToResource from
    /// ServerTaskResourceExtensionMethods does the mapping.
    /// </summary>
    public async Task<GetServerTaskResponse> Handle(GetServerTaskRequest request, CancellationToken cancellationToken)
        => new((await serverTasks.GetAsync(request.ServerTaskId.Value, cancellationToken)).ToResource());
}
