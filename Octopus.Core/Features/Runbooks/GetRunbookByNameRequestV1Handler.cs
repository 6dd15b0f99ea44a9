/*
 * Resolves the project through the shared name lookup, then finds the runbook by project id and by
 * name in any case, and maps it to a resource. The Git runbook handler also uses ToResource, so
 * both handlers return the same shape.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Octopus.Core.Features.Projects;
using Octopus.Core.Model.Exceptions;
using Octopus.Core.Model.Projects;
using Octopus.Core.Persistence;
using Octopus.Server.Extensibility.Mediator;
using Octopus.Server.MessageContracts.Features.Projects;
using Octopus.Server.MessageContracts.Features.Projects.Runbooks;

namespace Octopus.Core.Features.Runbooks;

/// <summary>The runbook of the name given (any case) in the project of the name given.</summary>
public class GetRunbookByNameRequestV1Handler(IReadOnlyDocumentStore<Project, string> projects, IReadOnlyDocumentStore<Runbook, RunbookIdentifier> runbooks)
    : IHandleRequest<GetRunbookByNameRequestV1, GetRunbookByNameResponseV1>
{
    public Task<GetRunbookByNameResponseV1> Handle(GetRunbookByNameRequestV1 request, CancellationToken cancellationToken)
    {
        var project = GetProjectByNameRequestHandler.Find(projects, request.ProjectName);
        var projectId = project.Id.ToProjectId();
        // All runbooks are read into memory and filtered there. If two names are equal up to case,
        // the first one found is returned.
        var runbook = runbooks.Query().AsEnumerable().FirstOrDefault(r => r.ProjectId == projectId && string.Equals(r.Name, request.RunbookName?.Value, StringComparison.OrdinalIgnoreCase))
                      ?? throw new EntityNotFoundException($"The runbook '{request.RunbookName}' of project '{project.Name}' was not found.");
        return Task.FromResult(new GetRunbookByNameResponseV1(ToResource(runbook)));
    }

    internal static RunbookResource ToResource(Runbook runbook)
        => new() { Id = runbook.Id.Value, Name = runbook.Name, SpaceId = runbook.SpaceId, ProjectId = runbook.ProjectId };
}
