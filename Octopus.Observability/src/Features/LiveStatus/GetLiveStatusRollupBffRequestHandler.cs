/*
 * Returns the rolled-up live status of the single application instance chosen by space, project,
 * environment and tenant. After the permission check, a missing instance yields NotSupported with
 * a default last-updated value. Otherwise the project's flag for combining health and sync status
 * is read and passed, with the instance ID, to the status cache, which provides the status.
 */
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Octopus.Core.Extensions;
using Octopus.Core.Model.Projects;
using Octopus.Core.Persistence;
using Octopus.Core.Security.Permissions;
using Octopus.Observability.Features.Caching;
using Octopus.Observability.MessageContracts.Features.Kubernetes;
using Octopus.Observability.Models;
using Octopus.Observability.Persistence.Repositories;
using Octopus.Server.Extensibility.Mediator;
using ViewLiveStatusRequest = Octopus.Core.Security.Restrictions.ModelRestrictionMap.Observability.ViewLiveStatusRequest;

namespace Octopus.Observability.Features.LiveStatus;

public class GetLiveStatusRollupBffRequestHandler(IAccessChecker<ViewLiveStatusRequest> accessChecker, IReadOnlyDocumentStore<Project, string> projectDocumentStore, ApplicationInstanceRepository applicationInstanceRepository,
    ApplicationInstanceStatusCache applicationInstanceStatusCache)
    : IHandleRequest<GetLiveStatusRollupBffRequest, GetLiveStatusRollupBffResponse>
{
    public async Task<GetLiveStatusRollupBffResponse> Handle(GetLiveStatusRollupBffRequest request, CancellationToken cancellationToken)
    {
        accessChecker.AssertCanView(new ViewLiveStatusRequest(request.SpaceId, request.ProjectId, request.EnvironmentId, request.TenantId));

        var applicationInstance = await applicationInstanceRepository.TryGet(request.SpaceId, request.ProjectId, request.EnvironmentId, request.TenantId, cancellationToken);

        // TryGet is used here instead of Get because having no application instance is a normal
        // outcome reported as NotSupported. The second argument is the default last-updated value.
        if (applicationInstance == null)
            return new GetLiveStatusRollupBffResponse(ApplicationInstanceLiveStatus.NotSupported.ToString(), default, request.SpaceId, request.ProjectId, request.EnvironmentId, request.TenantId);

        // Only the single flag is projected from the project. If no project matches,
        // FirstOrDefaultAsync yields the default value.
        var combineHealthAndSyncStatus = await projectDocumentStore
            .Query()
            .Where(p => p.Id == applicationInstance.ProjectId!.Value)
            .Select(p => p.CombineHealthAndSyncStatusInDashboardLiveStatus)
            .FirstOrDefaultAsync(cancellationToken);

        // The status comes from the cache rather than being computed here, and it depends on the
        // flag just read.
        var status = await applicationInstanceStatusCache.GetApplicationInstanceStatus(applicationInstance.Id, combineHealthAndSyncStatus, cancellationToken);

        return new GetLiveStatusRollupBffResponse(status.Status.ToString(), applicationInstance.LastUpdated, request.SpaceId, request.ProjectId, request.EnvironmentId, request.TenantId);
    }
}
