/*
 * Turns the project dashboard from the live status data source into the response. The project ID
 * is kept, and each environment becomes an entry carrying its ID, tenant and status, in the order
 * the source gives them.
 */
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Octopus.Observability.MessageContracts.Features.Kubernetes;
using Octopus.Server.Extensibility.Mediator;

namespace Octopus.Observability.Features.LiveStatus;

public class GetProjectLiveStatusBffRequestHandler(ILiveStatusDashboardDataSource liveStatusDashboardDataSource) : IHandleRequest<GetProjectLiveStatusBffRequest, GetProjectLiveStatusBffResponse>
{
    public async Task<GetProjectLiveStatusBffResponse> Handle(GetProjectLiveStatusBffRequest request, CancellationToken cancellationToken)
    {
        var projectLiveStatus = await liveStatusDashboardDataSource.GetProjectDashboard(request.SpaceId, request.ProjectId, cancellationToken);
        return MapToResponse(projectLiveStatus);
    }

    static GetProjectLiveStatusBffResponse MapToResponse(ProjectLiveStatus project)
        => new(
            new ProjectLiveStatusResource(
                project.Id,
                project.Environments.Select(Environment).ToList()));
    
    /// <summary>
    /// Copies the values field for field. A tenanted environment can therefore appear once per
    /// tenant, if the data source lists it that way.
    /// </summary>
    static EnvironmentLiveStatusResource Environment(EnvironmentLiveStatus env)
        => new(env.Id, env.TenantId, env.Status);
}
