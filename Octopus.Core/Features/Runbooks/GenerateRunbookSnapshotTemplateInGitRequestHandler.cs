using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Octopus.Core.Persistence.Git;
using Octopus.Server.Extensibility.Mediator;
using Octopus.Server.MessageContracts.Features.Projects.Releases;
using Octopus.Server.MessageContracts.Features.Projects.Runbooks.RunbookSnapshots;

namespace Octopus.Core.Features.Runbooks;

/// <summary>
/// The packages and Git resources that the actions of a runbook's process refer to, as the process
/// is at the ref given. A feed, package id, repository or branch given by a variable cannot be
/// looked up before the run, so it is not resolvable.
/// </summary>
public class GenerateRunbookSnapshotTemplateInGitRequestHandler(VersionControlledRunbookStore repository)
    : IHandleRequest<GenerateRunbookSnapshotTemplateInGitRequest, GenerateRunbookSnapshotTemplateInGitResponse>
{
    public async Task<GenerateRunbookSnapshotTemplateInGitResponse> Handle(GenerateRunbookSnapshotTemplateInGitRequest request, CancellationToken cancellationToken)
    {
        var (_, process) = await GetRunbookByNameInGitRequestV1Handler.Find(repository, request.ProjectId, request.GitRef, r => r.Id.Value == request.RunbookId.Value, request.RunbookId.Value, cancellationToken);
        var actions = process.AllActions.ToArray();
        return new GenerateRunbookSnapshotTemplateInGitResponse(new RunbookSnapshotTemplateResource
        {
            Packages = actions.SelectMany(a => a.Packages.Select(p => new ReleaseTemplatePackage
            {
                ActionName = a.Name, PackageReferenceName = p.Name, PackageId = p.PackageId ?? string.Empty, FeedId = p.FeedId ?? string.Empty, IsResolvable = Fixed(p.PackageId, p.FeedId)
            })).ToList(),
            GitResources = actions.SelectMany(a => a.GitDependencies.Select(d => new ReleaseTemplateGitResource
            {
                ActionName = a.Name, Name = d.Name ?? string.Empty, DefaultBranch = d.DefaultBranch ?? string.Empty, IsResolvable = Fixed(d.RepositoryUri, d.DefaultBranch)
            })).ToList()
        });
    }

    static bool Fixed(params string?[] values) => values.All(v => !string.IsNullOrEmpty(v) && !v.Contains("#{"));
}
