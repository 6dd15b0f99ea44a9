/*
 * Supplies live status dashboards either for a whole space or for a single project.
 */
using Octopus.Server.MessageContracts.Features.Projects;
using Octopus.Server.MessageContracts.Features.Spaces;
using System.Collections.Concurrent;
using System.Threading;
using System.Threading.Tasks;
using Octopus.Observability.MessageContracts.Features.Kubernetes;
using Octopus.Observability.Models;

namespace Octopus.Observability.Features.LiveStatus;

public interface ILiveStatusDashboardDataSource
{
    /// <summary>
    /// The partial name filters projects or project groups shown on the space dashboard.
    /// </summary>
    Task<ProjectsDashboardLiveStatus> GetSpaceDashboard(SpaceId spaceId, string projectOrGroupPartialName, CancellationToken cancellationToken);

    Task<ProjectLiveStatus> GetProjectDashboard(SpaceId spaceId, ProjectId projectId, CancellationToken cancellationToken);
}
