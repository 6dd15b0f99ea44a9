using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Octopus.Core.Model.Projects;
using Octopus.Core.Persistence;
using Octopus.Server.Extensibility.Mediator;
using Octopus.Server.MessageContracts.Features.Projects.Releases;
using Octopus.Server.MessageContracts.Features.Projects.Releases.Deployments;

namespace Octopus.Core.Features.Deployments;

/// <summary>
/// What a deployment of the release would run: each action of its process snapshot (or, for a release
/// with none, of its project's deployment process).
/// No prompted variables are kept here, so the preview has no form.
/// </summary>
public class GetPreviewRequestHandler(IReadOnlyDocumentStore<Release, ReleaseId> releases, IReadOnlyDocumentStore<DeploymentProcess, DeploymentProcessIdentifier> processes)
    : IHandleRequest<GetPreviewRequest, GetPreviewResponse>
{
    public async Task<GetPreviewResponse> Handle(GetPreviewRequest request, CancellationToken cancellationToken)
    {
        var release = await releases.GetAsync(request.ReleaseId, cancellationToken);
        var process = release.ProjectDeploymentProcessSnapshotId is { } snapshotId
            ? await processes.GetOrNullAsync(snapshotId, cancellationToken)
            : processes.Query().AsEnumerable().FirstOrDefault(p => p.ProjectId == release.ProjectId);
        var steps = process?.Steps ?? [];
        return new GetPreviewResponse(new DeploymentPreviewResource
        {
            StepsToExecute = steps.SelectMany(s => s.Actions).Select(a => new DeploymentTemplateStep { ActionId = a.Id, ActionName = a.Name }).ToList()
        });
    }
}
