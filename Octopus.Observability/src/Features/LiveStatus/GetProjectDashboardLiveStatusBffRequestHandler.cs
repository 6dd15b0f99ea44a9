/*
 * Answers a request for one project's live status by loading that project's dashboard for the
 * given space and project from the injected data source, then reshaping it into resource records.
 * The handler keeps no state beyond the data source. The project's source types are passed through
 * unchanged, and each environment is copied field by field.
 */
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Octopus.Observability.MessageContracts.Features.Kubernetes;
using Octopus.Server.Extensibility.Mediator;
using EnvironmentLiveStatus = Octopus.Observability.Features.LiveStatus.EnvironmentLiveStatus;

namespace Octopus.Observability.Features.LiveStatus;

public class GetProjectDashboardLiveStatusBffRequestHandler : IHandleRequest<GetProjectDashboardLiveStatusBffRequest, GetProjectDashboardLiveStatusBffResponse>
{
    private readonly ILiveStatusDashboardDataSource liveStatusDashboardDataSource;

    public GetProjectDashboardLiveStatusBffRequestHandler(
        ILiveStatusDashboardDataSource liveStatusDashboardDataSource)
    {
        this.liveStatusDashboardDataSource = liveStatusDashboardDataSource;
    }

    public async Task<GetProjectDashboardLiveStatusBffResponse> Handle(GetProjectDashboardLiveStatusBffRequest request, CancellationToken cancellationToken)
    {
        var projectDashboard = await liveStatusDashboardDataSource.GetProjectDashboard(request.SpaceId, request.ProjectId, cancellationToken);
        return MapToResponse(projectDashboard);
    }

    /// <summary>
    /// Environments keep the order the data source returns them in, and an empty environment list
    /// maps to an empty list.
    /// </summary>
    static GetProjectDashboardLiveStatusBffResponse MapToResponse(ProjectLiveStatus project) => new(
        new ProjectLiveStatusResource(
            project.Id,
            project.LiveStatusSourceTypes,
            project.Environments.Select(Environment).ToList()));

    static EnvironmentLiveStatusResource Environment(EnvironmentLiveStatus env) => new(env.Id, env.TenantId, env.Status);
}
