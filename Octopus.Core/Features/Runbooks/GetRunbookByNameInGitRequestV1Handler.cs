using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Octopus.Core.Features.Projects;
using Octopus.Core.Model.Exceptions;
using Octopus.Core.Model.Projects;
using Octopus.Core.Persistence;
using Octopus.Core.Persistence.Git;
using Octopus.Server.Extensibility.Mediator;
using Octopus.Server.MessageContracts.Features.Projects;
using Octopus.Server.MessageContracts.Features.Projects.Runbooks;
using Octopus.Server.MessageContracts.Git;

namespace Octopus.Core.Features.Runbooks;

/// <summary>The runbook of the name given (any case), as the Git repository of the project of the name given holds it at the ref given.</summary>
public class GetRunbookByNameInGitRequestV1Handler(IReadOnlyDocumentStore<Project, string> projects, VersionControlledRunbookStore repository)
    : IHandleRequest<GetRunbookByNameInGitRequestV1, GetRunbookByNameInGitResponseV1>
{
    public async Task<GetRunbookByNameInGitResponseV1> Handle(GetRunbookByNameInGitRequestV1 request, CancellationToken cancellationToken)
    {
        var project = GetProjectByNameRequestHandler.Find(projects, request.ProjectName);
        var (runbook, _) = await Find(repository, project.Id.ToProjectId(), request.GitRef, r => string.Equals(r.Name, request.RunbookName?.Value, StringComparison.OrdinalIgnoreCase), $"'{request.RunbookName}'", cancellationToken);
        return new GetRunbookByNameInGitResponseV1(GetRunbookByNameRequestV1Handler.ToResource(runbook));
    }

    /// <summary>The runbook (with its process) that matches, at the ref given; a ref the repository lacks is not found.</summary>
    internal static async Task<(Runbook Runbook, RunbookProcess Process)> Find(VersionControlledRunbookStore repository, ProjectId projectId, GitUnknownRef gitRef, Func<Runbook, bool> match, string runbookName, CancellationToken cancellationToken)
    {
        var runbooks = await repository.RunbooksAt(projectId, gitRef.Value, cancellationToken)
                       ?? throw new EntityNotFoundException($"The Git ref '{gitRef.Value}' was not found in the repository of project {projectId}.");
        var found = runbooks.FirstOrDefault(r => match(r.Runbook));
        return found.Runbook is not null ? found : throw new EntityNotFoundException($"The runbook {runbookName} was not found at Git ref '{gitRef.Value}' of project {projectId}.");
    }
}
