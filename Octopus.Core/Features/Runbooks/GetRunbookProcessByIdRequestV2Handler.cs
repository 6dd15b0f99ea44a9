/*
 * Serves two request types, one for database projects and one for Git projects, through a single
 * lookup. The lookup loads the process by id, checks that it belongs to the project named in the
 * request, and maps its steps to resources.
 */
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Octopus.Core.Model.Exceptions;
using Octopus.Core.Model.Projects;
using Octopus.Core.Persistence;
using Octopus.Server.Extensibility.Mediator;
using Octopus.Server.MessageContracts;
using Octopus.Server.MessageContracts.Features.Projects;
using Octopus.Server.MessageContracts.Features.Projects.Runbooks.RunbookProcesses;

namespace Octopus.Core.Features.Runbooks;

/// <summary>
/// A project's runbook process by id. The frozen copy that a run used is kept in the store whether
/// the runbook lives in the database or in Git, so both requests read it there.
/// </summary>
public class GetRunbookProcessByIdRequestV2Handler(IReadOnlyDocumentStore<RunbookProcess, RunbookProcessIdentifier> processes)
    : IHandleRequest<GetRunbookProcessByIdWithProjectIdInDatabaseRequestV2, GetRunbookProcessByIdResponseV2>,
      IHandleRequest<GetRunbookProcessByIdWithProjectIdInGitRequestV2, GetRunbookProcessByIdResponseV2>
{
    public Task<GetRunbookProcessByIdResponseV2> Handle(GetRunbookProcessByIdWithProjectIdInDatabaseRequestV2 request, CancellationToken cancellationToken)
        => Get(request.RunbookProcessId, request.ProjectId, cancellationToken);

    public Task<GetRunbookProcessByIdResponseV2> Handle(GetRunbookProcessByIdWithProjectIdInGitRequestV2 request, CancellationToken cancellationToken)
        => Get(request.RunbookProcessId, request.ProjectId, cancellationToken);

    async Task<GetRunbookProcessByIdResponseV2> Get(RunbookProcessId id, ProjectId projectId, CancellationToken cancellationToken)
    {
        var process = await processes.GetAsync(new RunbookProcessDatabaseId(id.Value), cancellationToken);
        // A process owned by a different project is reported as not found, so the response only
        // holds a process of the requested project.
        if (process.ProjectId != projectId)
            throw new EntityNotFoundException($"The runbook process {id} does not belong to the project {projectId}.");
        // Each step's resource is cast to the base process element type to fill the list, and the
        // id in the response is the one that was requested.
        return new GetRunbookProcessByIdResponseV2(new RunbookProcessV2Resource { Id = id, Steps = process.Steps.Select(s => (ProcessElementResource)s.ToResource()).ToList() });
    }
}
