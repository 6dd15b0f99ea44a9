/*
 * Builds the space-wide live status dashboard. It asks the data source for the space's dashboard,
 * filtered by a partial project or group name, then maps the result into nested resources: groups
 * hold projects, and projects hold environments. The space-level availability flag, the flag for
 * Kubernetes targets without live status capabilities, and the source types are copied as they
 * are. Groups, projects and environments keep the order the data source gives.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Octopus.Observability.MessageContracts.Features.Kubernetes;
using Octopus.Server.Extensibility.Mediator;
using EnvironmentLiveStatus = Octopus.Observability.Features.LiveStatus.EnvironmentLiveStatus;

namespace Octopus.Observability.Features.LiveStatus;

public class GetProjectsDashboardLiveStatusBffRequestHandler : IHandleRequest<GetProjectsDashboardLiveStatusBffRequest, GetProjectsDashboardLiveStatusBffResponse>
{
    private readonly ILiveStatusDashboardDataSource liveStatusDashboardDataSource;

    public GetProjectsDashboardLiveStatusBffRequestHandler(
        ILiveStatusDashboardDataSource liveStatusDashboardDataSource)
    {
        this.liveStatusDashboardDataSource = liveStatusDashboardDataSource;
    }

    public async Task<GetProjectsDashboardLiveStatusBffResponse> Handle(GetProjectsDashboardLiveStatusBffRequest request, CancellationToken cancellationToken)
    {
        // The partial name is passed through untouched, so any matching or filtering is left to
        // the data source.
        var projectDashboard = await liveStatusDashboardDataSource.GetSpaceDashboard(request.SpaceId, request.ProjectOrGroupPartialName, cancellationToken);
        return MapToResponse(projectDashboard);
    }

    static GetProjectsDashboardLiveStatusBffResponse MapToResponse(ProjectsDashboardLiveStatus projectsDashboardLiveStatus) => new(
        projectsDashboardLiveStatus.LiveStatusAvailableForSpace,
        projectsDashboardLiveStatus.HasK8sTargetsWithoutLiveStatusCapabilities,
        projectsDashboardLiveStatus.LiveStatusSourceTypes,
        projectsDashboardLiveStatus.ProjectGroups
            .Select(Group)
            .ToList());

    static ProjectGroupLiveStatusResource Group(ProjectGroupLiveStatus group) => new(
        group.Id,
        group.Projects
            .Select(Project)
            .ToList());

    /// <summary>
    /// Per-project source types are always sent as a new empty list here, so only the space-level
    /// list set in MapToResponse carries source types in this response.
    /// </summary>
    static ProjectLiveStatusResource Project(ProjectLiveStatus project) => new(
        project.Id,
        new List<ResourceSourceType>(),
        project.Environments.Select(Environment).ToList()
    );

    static EnvironmentLiveStatusResource Environment(EnvironmentLiveStatus env) => new(env.Id, env.TenantId, env.Status);
}
