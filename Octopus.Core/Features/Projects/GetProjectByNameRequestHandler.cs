/*
 * Resolves a project by name, in any case, within the current message's space and maps it to a
 * resource. Of the persistence settings, only whether runbooks are in Git is carried across. The
 * release and runbook handlers call Find to resolve project names the same way.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Octopus.Core.Model.Exceptions;
using Octopus.Core.Model.Projects;
using Octopus.Core.Persistence;
using Octopus.Core.Spaces;
using Octopus.Server.Extensibility.Mediator;
using Octopus.Server.MessageContracts.Features.Projects;

namespace Octopus.Core.Features.Projects;

/// <summary>The project of the name given (any case), from the document store, within the message's space.</summary>
public class GetProjectByNameRequestHandler(IReadOnlyDocumentStore<Project, string> projects) : IHandleRequest<GetProjectByNameRequest, GetProjectByNameResponse>
{
    public Task<GetProjectByNameResponse> Handle(GetProjectByNameRequest request, CancellationToken cancellationToken)
    {
        var project = Find(projects, request.ProjectName);
        return Task.FromResult(new GetProjectByNameResponse(new ProjectResource { Id = project.Id, Name = project.Name, SpaceId = project.SpaceId, PersistenceSettings = ToResource(project.PersistenceSettings) }));
    }

    /// <summary>
    /// Null, and any settings other than Git settings, give null. Git settings keep only the
    /// runbooks-in-Git flag.
    /// </summary>
    static PersistenceSettingsResource? ToResource(PersistenceSettings? settings)
        => settings is GitPersistenceSettings git ? new GitPersistenceSettingsResource { ConversionState = new() { RunbooksAreInGit = git.ConversionState.RunbooksAreInGit } } : null;

    /// <summary>
    /// The space's projects are loaded and then matched in memory. If two names differ only by
    /// case, the first one found is returned.
    /// </summary>
    internal static Project Find(IReadOnlyDocumentStore<Project, string> projects, ProjectName name)
        => projects.InMessageSpace().Query().AsEnumerable().FirstOrDefault(p => string.Equals(p.Name, name?.Value, StringComparison.OrdinalIgnoreCase))
           ?? throw new EntityNotFoundException($"The project '{name}' was not found.");
}
