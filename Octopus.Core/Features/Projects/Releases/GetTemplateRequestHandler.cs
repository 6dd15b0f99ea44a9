/*
 * Resolves the project and checks that the named release exists, failing if either is missing.
 * Every environment in the message's space becomes a promotion target. For each tenant there with
 * an entry for this project, the tenant gets the subset of those targets that its entry names.
 */
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Octopus.Core.Model.Environments;
using Octopus.Core.Model.Projects;
using Octopus.Core.Model.Tenants;
using Octopus.Core.Persistence;
using Octopus.Core.Spaces;
using Octopus.Server.Extensibility.Mediator;
using Octopus.Server.MessageContracts.Features.DeploymentEnvironments;
using Octopus.Server.MessageContracts.Features.Projects;
using Octopus.Server.MessageContracts.Features.Projects.Releases;
using Octopus.Server.MessageContracts.Features.Projects.Releases.Deployments;

namespace Octopus.Core.Features.Projects.Releases;

/// <summary>
/// Where the release can be deployed: every environment (no lifecycle limits it here), and for each
/// tenant connected to the project, the environments it is connected to in that project.
/// </summary>
public class GetTemplateRequestHandler(
    IReadOnlyDocumentStore<Project, string> projects,
    IReadOnlyDocumentStore<Release, ReleaseId> releases,
    IReadOnlyDocumentStore<DeploymentEnvironmentBase, string> environments,
    IReadOnlyDocumentStore<Tenant, string> tenants)
    : IHandleRequest<GetTemplateRequest, GetTemplateResponse>
{
    public Task<GetTemplateResponse> Handle(GetTemplateRequest request, CancellationToken cancellationToken)
    {
        var project = GetProjectByNameRequestHandler.Find(projects, request.ProjectName);
        // This call is made only for the not-found exception it may throw, and the returned
        // release is discarded.
        GetProjectReleaseByVersionRequestHandler.Find(releases, project, request.ReleaseVersion);
        var projectId = project.Id.ToProjectId();
        var targets = environments.InMessageSpace().Query().AsEnumerable().Select(e => new DeploymentPromotionTarget { Id = e.Id.ToDeploymentEnvironmentId(), Name = e.Name }).ToList();
        // Tenants without this project as a key are left out entirely. A tenant whose entry names
        // no known environment still appears, with an empty target list.
        var tenantPromotions = tenants.InMessageSpace().Query().AsEnumerable()
            .Where(t => t.ProjectEnvironments.ContainsKey(projectId))
            .Select(t => new ReleaseTenantPromotionResource { Id = t.Id, Name = t.Name, PromoteTo = targets.Where(e => t.ProjectEnvironments[projectId].Contains(e.Id)).ToList() })
            .ToList();
        return Task.FromResult(new GetTemplateResponse(new DeploymentTemplateResource { PromoteTo = targets, TenantPromotions = tenantPromotions }));
    }
}
