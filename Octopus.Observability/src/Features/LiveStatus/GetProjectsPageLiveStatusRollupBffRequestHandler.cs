/*
 * Builds the projects-page live status rollup for a space. The data source does the filtering by
 * the partial project or group name; this handler only reshapes the result into a tree of groups,
 * projects and environments. The flag saying whether live status is available for the space is
 * kept alongside the groups.
 */
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Octopus.Observability.MessageContracts.Features.Kubernetes;
using Octopus.Server.Extensibility.Mediator;

namespace Octopus.Observability.Features.LiveStatus;

public class GetProjectsPageLiveStatusRollupBffRequestHandler(ILiveStatusDashboardDataSource liveStatusDashboardDataSource) : IHandleRequest<GetProjectsPageLiveStatusRollupBffRequest, GetProjectsPageLiveStatusRollupBffResponse>
{
    public async Task<GetProjectsPageLiveStatusRollupBffResponse> Handle(GetProjectsPageLiveStatusRollupBffRequest request, CancellationToken cancellationToken)
    {
        // The partial name is passed through unchanged, so any matching rules belong to the data
        // source.
        var projectsDashboardLiveStatus = await liveStatusDashboardDataSource.GetSpaceDashboard(request.SpaceId, request.ProjectOrGroupPartialName, cancellationToken);
        return MapToResponse(projectsDashboardLiveStatus);
    }

    /// <summary>
    /// The groups are projected with Select alone, while the projects and environments inside each
    /// group are materialised with ToList.
    /// </summary>
    static GetProjectsPageLiveStatusRollupBffResponse MapToResponse(ProjectsDashboardLiveStatus projectsDashboardLiveStatus) 
        => new(
            projectsDashboardLiveStatus.LiveStatusAvailableForSpace,
            projectsDashboardLiveStatus.ProjectGroups.Select(Group));

    static ProjectGroupLiveStatusRollupResource Group(ProjectGroupLiveStatus group)
        => new(
            group.Id,
            group.Projects.Select(Project).ToList());

    static ProjectLiveStatusRollupResource Project(ProjectLiveStatus project)
        => new(
            project.Id, 
            project.Environments.Select(Environment).ToList());

    /// <summary>
    /// Same field-for-field mapping as the single-project handler, but into the rollup resource
    /// type.
    /// </summary>
    static EnvironmentLiveStatusRollupResource Environment(EnvironmentLiveStatus env)
        => new(env.Id, env.TenantId, env.Status);
}
