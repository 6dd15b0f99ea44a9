/*
 * Loads a runbook run by id and maps it to a resource, turning its task id into a typed server
 * task id.
 */
using System.Threading;
using System.Threading.Tasks;
using Octopus.Core.Model.Projects;
using Octopus.Core.Persistence;
using Octopus.Server.Extensibility.Mediator;
using Octopus.Server.MessageContracts.Features.Projects.Runbooks.RunbookRuns;
using Octopus.Server.MessageContracts.Features.ServerTasks;

namespace Octopus.Core.Features.Runbooks;

public class GetRunbookRunByIdRequestHandler(IReadOnlyDocumentStore<RunbookRun, string> runbookRuns) : IHandleRequest<GetRunbookRunByIdRequest, GetRunbookRunByIdResponse>
{
    public async Task<GetRunbookRunByIdResponse> Handle(GetRunbookRunByIdRequest request, CancellationToken cancellationToken)
    {
        // The string inside the request's typed id is used as the store key.
        var run = await runbookRuns.GetAsync(request.RunbookRunId.Value, cancellationToken);
        // The space id in the resource comes from the request, not from the stored run.
        return new GetRunbookRunByIdResponse(new RunbookRunResource
        {
            Id = run.Id,
            SpaceId = request.SpaceId,
            ProjectId = run.ProjectId,
            RunbookSnapshotId = run.RunbookSnapshotId,
            FrozenRunbookProcessId = run.FrozenRunbookProcessId,
            TaskId = run.TaskId.ToServerTaskId()
        });
    }
}
