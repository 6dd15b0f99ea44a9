/*
 * Resolves the project through the shared name lookup, then finds the release of that project
 * whose stored version string parses equal to the requested version, and maps it to a resource.
 * The template handler calls Find only to confirm that a release exists.
 */
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Octopus.Core.Model.Exceptions;
using Octopus.Core.Model.Projects;
using Octopus.Core.Persistence;
using Octopus.Server.Extensibility.Mediator;
using Octopus.Server.MessageContracts.Features.Projects;
using Octopus.Server.MessageContracts.Features.Projects.Releases;
using Octopus.Versioning.Octopus;

namespace Octopus.Core.Features.Projects.Releases;

/// <summary>The release of the named project whose version parses equal to the one given.</summary>
public class GetProjectReleaseByVersionRequestHandler(IReadOnlyDocumentStore<Project, string> projects, IReadOnlyDocumentStore<Release, ReleaseId> releases)
    : IHandleRequest<GetProjectReleaseByVersionRequest, GetProjectReleaseByVersionResponse>
{
    public Task<GetProjectReleaseByVersionResponse> Handle(GetProjectReleaseByVersionRequest request, CancellationToken cancellationToken)
    {
        var project = GetProjectByNameRequestHandler.Find(projects, request.ProjectName);
        var release = Find(releases, project, request.Version);
        return Task.FromResult(new GetProjectReleaseByVersionResponse(new ReleaseResource { Id = release.Id, Version = release.Version, ProjectId = release.ProjectId }));
    }

    /// <summary>
    /// Versions are compared after parsing rather than as text, so differently written forms that
    /// parse equal will match. Releases are read into memory, only this project's releases are
    /// parsed, and the first equal one is returned.
    /// </summary>
    internal static Release Find(IReadOnlyDocumentStore<Release, ReleaseId> releases, Project project, Octopus.Versioning.IVersion version)
    {
        var parser = new OctopusVersionParser();
        var projectId = project.Id.ToProjectId();
        return releases.Query().AsEnumerable().FirstOrDefault(r => r.ProjectId == projectId && parser.Parse(r.Version).CompareTo(version) == 0)
               ?? throw new EntityNotFoundException($"Release '{version}' of project '{project.Name}' was not found.");
    }
}
