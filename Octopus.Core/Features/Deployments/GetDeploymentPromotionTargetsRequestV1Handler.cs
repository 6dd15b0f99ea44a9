/*
 * Works out promotion targets by name. It first resolves the project by name and the release by
 * version within it, then keeps the environments of the message's space whose names match any
 * requested name case-insensitively, returning each one's typed id and name.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Octopus.Core.Features.Projects;
using Octopus.Core.Features.Projects.Releases;
using Octopus.Core.Model.Environments;
using Octopus.Core.Model.Projects;
using Octopus.Core.Persistence;
using Octopus.Core.Spaces;
using Octopus.Server.Extensibility.Mediator;
using Octopus.Server.MessageContracts.Features.DeploymentEnvironments;
using Octopus.Server.MessageContracts.Features.Projects.Releases;
using Octopus.Server.MessageContracts.Features.Projects.Releases.Deployments;

namespace Octopus.Core.Features.Deployments;

/// <summary>
/// The environments of the names asked for that the release can be deployed to: here, every
/// environment the store holds (no lifecycle limits them), once the project and release are found.
/// </summary>
public class GetDeploymentPromotionTargetsRequestV1Handler(
    IReadOnlyDocumentStore<Project, string> projects,
    IReadOnlyDocumentStore<Release, ReleaseId> releases,
    IReadOnlyDocumentStore<DeploymentEnvironmentBase, string> environments)
    : IHandleRequest<GetDeploymentPromotionTargetsRequestV1, GetDeploymentPromotionTargetsResponseV1>
{
    public Task<GetDeploymentPromotionTargetsResponseV1> Handle(GetDeploymentPromotionTargetsRequestV1 request, CancellationToken cancellationToken)
    {
        // The project is found before the release because the release lookup needs the project.
        var project = GetProjectByNameRequestHandler.Find(projects, request.ProjectName);
        // The result is not kept, so the targets returned do not depend on which release was
        // found.
        GetProjectReleaseByVersionRequestHandler.Find(releases, project, request.ReleaseVersion);
        // Every environment in the space is loaded into memory and tested once. For example, the
        // names ["production", "PRODUCTION"] give the single target "Production". Order follows
        // the store's query, not the order of the requested names.
        var targets = environments.InMessageSpace().Query().AsEnumerable()
            .Where(e => request.EnvironmentNames.Any(n => string.Equals(n.Value, e.Name, StringComparison.OrdinalIgnoreCase)))
            .Select(e => new DeploymentPromotionTarget { Id = e.Id.ToDeploymentEnvironmentId(), Name = e.Name })
            .ToArray();
        return Task.FromResult(new GetDeploymentPromotionTargetsResponseV1(targets));
    }
}
