/*
 * Answers a live-status request for one project, environment and tenant application instance by
 * checking view access, loading the instance and building a summary from its cached status. When
 * the caller wants more than the summary, applied, child and unknown desired resources are loaded
 * once and split by source type into a per-machine view and an Argo CD application view. Before
 * the Argo CD view is mapped, a resource-watch request is queued to the gateway of each linked
 * Argo CD application. When the health-verification toggle is on, apps whose Git state drifted are
 * also marked. Handle drives the whole flow, and the private helpers filter the shared collections
 * and pass them to LiveStatusResourceMapper.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Octopus.ArgoCD.Gateway.MessageContracts;
using Octopus.Core.Extensions;
using Octopus.Core.Features.Kubernetes.ArgoCD;
using Octopus.Core.Grpc.Stream;
using Octopus.Core.Model.Kubernetes.ArgoCD;
using Octopus.Core.Model.Projects;
using Octopus.Core.Persistence;
using Octopus.Core.Security.Permissions;
using Octopus.Core.Security.Restrictions.ModelRestrictionMap.Observability;
using Octopus.Data.Model;
using Octopus.Observability.Features.Caching;
using Octopus.Observability.Features.LiveStatus.ArgoCD;
using Octopus.Observability.MessageContracts.Features.Kubernetes;
using Octopus.Observability.Models;
using Octopus.Observability.Persistence.Repositories;
using Octopus.Server.Extensibility.Mediator;
using Octopus.Server.MessageContracts.Features.Kubernetes.ArgoCD;
using Octopus.Server.MessageContracts.Grpc;

namespace Octopus.Observability.Features.LiveStatus;

public class GetLiveStatusRequestHandler(
    IAccessChecker<ViewLiveStatusRequest> accessChecker,
    IReadOnlyDocumentStore<Project, string> projectDocumentStore,
    ApplicationInstanceRepository applicationInstanceRepository,
    ApplicationInstanceStatusCache applicationInstanceStatusCache,
    DesiredResourceRepository<DesiredResource> desiredResourceRepository,
    AppliedKubernetesMonitoredResourceRepository appliedResourceRepository,
    ChildKubernetesMonitoredResourceRepository childResourceRepository,
    IReadOnlyDocumentStore<ArgoCDApplication, ArgoCDApplicationId> argoCDApplicationDocumentStore,
    IStreamConnectionManager<WatchApplicationResourcesResponse, WatchApplicationResourcesRequest> argoWatchResourceConnectionManager,
    IReadOnlyDocumentStore<ArgoCDGateway, ArgoCDGatewayId> argoCDGatewayDocumentStore,
    IReadOnlyDocumentStore<ArgoCDApplicationSourceGitState, ArgoCDApplicationSourceGitStateId> argoCDApplicationSourceGitStateDocumentStore,
    VerifyArgoCDApplicationHealthFeatureToggle verifyArgoCDApplicationHealthFeatureToggle
        )
    : IHandleRequest<MessageContracts.Features.Kubernetes.GetLiveStatusRequest, MessageContracts.Features.Kubernetes.GetLiveStatusResponse>
{
    public async Task<MessageContracts.Features.Kubernetes.GetLiveStatusResponse> Handle(MessageContracts.Features.Kubernetes.GetLiveStatusRequest request,
        CancellationToken cancellationToken)
    {
        // This check runs before any data is read because the Argo CD application query further
        // down runs as the system runner and relies on it for permissions.
        accessChecker.AssertCanView(new ViewLiveStatusRequest(request.SpaceId, request.ProjectId, request.EnvironmentId, request.TenantId));

        // The instance is keyed by space, project, environment and tenant together, and a null
        // result means nothing has been deployed for that combination.
        var appInstance = await applicationInstanceRepository.TryGet(request.SpaceId, request.ProjectId, request.EnvironmentId, request.TenantId, cancellationToken);

        LiveStatusSummaryResource summary;

        if (appInstance == null)
        {
            // With no instance, the response has an empty machine list and a NotSupported summary
            // whose last-updated value is the default Instant.
            summary = new LiveStatusSummaryResource("NotSupported", "NotSupported", "NotApplicable",
                default(NodaTime.Instant));
            return new MessageContracts.Features.Kubernetes.GetLiveStatusResponse(System.Array.Empty<MessageContracts.Features.Kubernetes.KubernetesMachineLiveStatusResource>(), summary);
        }

        //Check if the project should show combined sync and health status on the Kubernetes Dashboard
        var combineHealthAndSyncStatus = await projectDocumentStore.Query()
            .Where(p => p.Id == appInstance.ProjectId.Value)
            .Select(p => p.CombineHealthAndSyncStatusInDashboardLiveStatus)
            .FirstOrDefaultAsync(cancellationToken);

        // If the project is not found, FirstOrDefaultAsync yields false, so the cache is asked for
        // the uncombined status.
        var appInstanceStatus =
            //Get cached status from ArgoCD if our cache is stale or we don't have a cached status
            //We'll compute the summary status using the cached sync status and the latest app instance live status
            await applicationInstanceStatusCache.GetApplicationInstanceStatus(appInstance.Id, combineHealthAndSyncStatus, cancellationToken);

        // Without the combine flag, liveStatus and appInstanceStatus are the same object, so the
        // first two summary fields match.
        var liveStatus = appInstanceStatus;

        //Recompute the application instance status from K8s resource status
        //the cached app instance status is typically a few seconds behind because of the polling interval
        if (combineHealthAndSyncStatus)
        {
            // A second lookup with the flag off gives the uncombined status, so that the summary
            // can carry both the combined and the plain health status.
            liveStatus = await applicationInstanceStatusCache.GetApplicationInstanceStatus(appInstance.Id, false, cancellationToken);
        }

        // The fields, in order, are the possibly combined status, the uncombined live status, the
        // sync status and the time the cached status was last updated.
        summary = new LiveStatusSummaryResource(appInstanceStatus.Status.ToString(), liveStatus.Status.ToString(), appInstanceStatus.SyncStatus.ToString(), appInstanceStatus.LastUpdated);

        // A summary-only request stops here, so no resources are loaded and no watch requests are
        // queued to gateways.
        if (request.SummaryOnly)
            return new MessageContracts.Features.Kubernetes.GetLiveStatusResponse(System.Array.Empty<MessageContracts.Features.Kubernetes.KubernetesMachineLiveStatusResource>(), summary);

        // Applied and child resources are loaded once and shared by the machine path and the Argo
        // CD path, each of which filters them by ResourceSourceType.
        var appliedResources = await appliedResourceRepository.List(appInstance.Id, cancellationToken);
        var childResources = await childResourceRepository.List(appInstance.Id, cancellationToken);

        // Only applied resources of the Unknown type give desired-resource ids, and the resolved
        // desired resources are later split into Kubernetes and Argo CD subtypes.
        var unknownDesiredResources = await desiredResourceRepository.GetMany(appInstance.Id,
            appliedResources.OfType<UnknownKubernetesMonitoredResource>().Select(r => r.DesiredResourceId),
            cancellationToken);
        var unknownResources = unknownDesiredResources.ToReadOnlyArray();

        var machines = GetMachineLiveStatus(appInstance, appliedResources, unknownResources, childResources);

        // An application is linked when any of its sources matches the instance's project,
        // environment and tenant, and the dictionary lets the drift check look up each app's sync
        // status by id.
        var argoCDApplications = await argoCDApplicationDocumentStore
            .AsSystemRunner("Permission checks are done explicitly above")
            .Query()
            .Where(app =>
                app.ApplicationSources.Any(s =>
                    s.ProjectId == appInstance.ProjectId && s.EnvironmentId == appInstance.EnvironmentId && s.TenantId == appInstance.TenantId))
            .ToDictionaryAsync(a => a.Id, cancellationToken);

        // When the toggle is off this set stays empty, so no application is reported as drifted.
        var appIdsWithGitDrift = new HashSet<ArgoCDApplicationId>();
        if (await verifyArgoCDApplicationHealthFeatureToggle.IsEnabled(cancellationToken))
        {
            appIdsWithGitDrift = await GetArgoCDAppsWithGitDrift(appInstance, argoCDApplications, cancellationToken);
        }

        var kubernetesArgoCDInstanceLiveStatusResources = await GetArgoCDLiveStatus(appInstance,
            argoCDApplications.Values,
            appliedResources,
            unknownResources,
            childResources,
            appIdsWithGitDrift,
            cancellationToken);

        // Machine statuses, Argo CD statuses and the summary are returned together in the Argo
        // CD-specific response.
        return new GetArgoCDLiveStatusResponse(machines, kubernetesArgoCDInstanceLiveStatusResources, summary);
    }

    /// <summary>
    /// Returns the ids of linked apps whose Git state has drifted and whose sync status would reduce
    /// to GitDrift. An empty lookup yields an empty set.
    /// </summary>
    private async Task<HashSet<ArgoCDApplicationId>> GetArgoCDAppsWithGitDrift(ApplicationInstance appInstance,
        Dictionary<ArgoCDApplicationId, ArgoCDApplication> argoCDAppLookup, CancellationToken cancellationToken)
    {
        // The keys are copied into a list so the query can filter on them with Contains.
        var argoCDAppIds = argoCDAppLookup.Keys.ToList();

        var gitStatusCodes = await argoCDApplicationSourceGitStateDocumentStore.Query()
            .Where(gs => argoCDAppIds.Contains(gs.ArgoCDApplicationId))
            .Select(gs => new
            {
                gs.ArgoCDApplicationId,
                gs.GitSyncStatusCode
            })
            .ToListAsync(cancellationToken);

        // Only git states that drifted (OutOfSync) are candidates; any other code never marks an
        // app as drifted.
        return gitStatusCodes
            .Where(gs => gs.GitSyncStatusCode == ArgoCDGitSyncStatusCode.OutOfSync)
            .Where(gs =>
            {
                // Indexing the lookup cannot miss, because the query only returned git states
                // whose application id came from its keys.
                var status = ArgoCDStatusMapper.MapArgoCDApplicationSyncStatus(argoCDAppLookup[gs.ArgoCDApplicationId].SyncStatusCode);
                // The app's own mapped status is reduced together with GitDrift under the
                // instance's deployment status, and the app counts as drifted only when GitDrift
                // wins; if the reducer picks the app's own status instead, the app is left out.
                var desiredSyncStatus = SyncStatusReducer.Reduce(appInstance.DeploymentStatus, [status, SyncStatusCode.GitDrift]);
                return desiredSyncStatus == SyncStatusCode.GitDrift;
            })
            .Select(gs => gs.ArgoCDApplicationId)
            .ToHashSet();
    }

    private IReadOnlyCollection<MessageContracts.Features.Kubernetes.KubernetesMachineLiveStatusResource> GetMachineLiveStatus(
        ApplicationInstance appInstance,
        IReadOnlyCollection<AppliedKubernetesMonitoredResource> appliedResources,
        IReadOnlyCollection<DesiredResource> unknownDesiredResources,
        IReadOnlyCollection<ChildKubernetesMonitoredResource> childResources)
    {
        // Only Kubernetes desired resources are taken from the shared unknown list here, and the
        // Argo CD ones are handled in GetArgoCDLiveStatus.
        var k8SUnknownKubernetesMonitoredResources = unknownDesiredResources
            .OfType<KubernetesDesiredResource>()
            .ToList();

        // Only resources reported by the Kubernetes monitor belong to machines, and resources from
        // Argo CD applications are excluded.
        var kubernetesMonitoredResources = appliedResources
            .Where(x => x.ResourceSourceType == ResourceSourceType.KubernetesMonitor)
            .ToReadOnlyArray();

        var kubernetesMonitoredChildResources = childResources
            .Where(x => x.ResourceSourceType == ResourceSourceType.KubernetesMonitor)
            .ToReadOnlyArray();

        // The deployment status is passed through so the mapper can judge each machine's resources
        // against it.
        return LiveStatusResourceMapper.MapLiveStatusForMachines(
            appInstance.DeploymentStatus,
            kubernetesMonitoredResources,
            kubernetesMonitoredChildResources,
            k8SUnknownKubernetesMonitoredResources);
    }

    private async Task<IReadOnlyCollection<MessageContracts.Features.Kubernetes.KubernetesArgoCDInstanceLiveStatusResource>> GetArgoCDLiveStatus(
        ApplicationInstance appInstance,
        IReadOnlyCollection<ArgoCDApplication> argoCDApplications,
        IReadOnlyCollection<AppliedKubernetesMonitoredResource> appliedResources,
        IReadOnlyCollection<DesiredResource> unknownDesiredResources,
        IReadOnlyCollection<ChildKubernetesMonitoredResource> childResources,
        ISet<ArgoCDApplicationId> applicationIdsWithGitDrift,
        CancellationToken cancellationToken)
    {
        // Each application's gateway is fetched and its message awaited in turn, so an empty
        // collection queues nothing and two apps on one gateway fetch it twice.
        foreach (var app in argoCDApplications)
        {
            // The gateway is loaded to obtain the gRPC client id that identifies its stream
            // connection.
            var argoCDGateway = await argoCDGatewayDocumentStore.GetAsync(app.ArgoCDGatewayId, cancellationToken);

            // The queue result is not checked, so mapping goes on whether or not the message was
            // queued.
            await argoWatchResourceConnectionManager.TryQueueMessage(StreamConnectionId.FromGrpcClientId(argoCDGateway.GrpcClientId),
                new WatchApplicationResourcesRequest
                {
                    Query =
                    {
                        new WatchApplicationQuery
                        {
                            // The app's name, Argo CD project, namespace and uid in string form
                            // make up the watch query.
                            ApplicationName = app.Name,
                            ApplicationProject = app.ProjectName.Value,
                            ApplicationNamespace = app.KubernetesNamespace.Value,
                            ApplicationUid = new ApplicationUid { Value = app.Uid.ToString() }
                        }
                    }
                }, cancellationToken);
        }

        // This is the Argo CD share of the unknown desired resources, the counterpart of the
        // Kubernetes filter in GetMachineLiveStatus.
        var argoCDUnknownResources = unknownDesiredResources.OfType<ArgoCDDesiredResource>().ToList();

        // Applied and child resources are narrowed to those sourced from Argo CD applications,
        // mirroring the KubernetesMonitor filter used for machines.
        var argoCDMonitoredResources = appliedResources
            .Where(x => x.ResourceSourceType == ResourceSourceType.ArgoCDApplication)
            .ToReadOnlyArray();

        var argoCDMonitoredChildResources = childResources
            .Where(x => x.ResourceSourceType == ResourceSourceType.ArgoCDApplication)
            .ToReadOnlyArray();

        // The drift id set is handed to the mapper so it can set the status of each flagged
        // application.
        return LiveStatusResourceMapper.MapLiveStatusForArgoCDApplications(
            appInstance.DeploymentStatus,
            argoCDApplications,
            argoCDMonitoredResources,
            argoCDMonitoredChildResources,
            argoCDUnknownResources,
            applicationIdsWithGitDrift);
    }
}
