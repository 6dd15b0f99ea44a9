/*
 * Answers a live-status request for an Argo CD item once the caller passes the view check for its
 * space, project, environment and tenant. If the request's source resolves to a stored gateway,
 * the request's resource id is read as an application UID, and that application is mapped from its
 * stored manifest. Otherwise the application instance is loaded, the stream connection and parent
 * application are stored in fields, and the work goes to the inherited HandleRequest; manifests
 * are then fetched live from the gateway. On both paths, Git drift can override the sync status to
 * Unknown.
 */
using Octopus.Core.Extensions;
using Octopus.Server.MessageContracts;
using Octopus.Core.Features.Kubernetes.ArgoCD;
using Octopus.Core.Grpc.Stream;
using Octopus.Core.Model.Exceptions;
using Octopus.Core.Model.Kubernetes.ArgoCD;
using Octopus.Core.Persistence;
using Octopus.Core.Security.Permissions;
using Octopus.Core.Security.Restrictions.ModelRestrictionMap.Observability;
using Octopus.FeatureToggles;
using Octopus.Observability.MessageContracts.Features.Kubernetes;
using Octopus.Observability.Models;
using Octopus.Observability.Persistence.Repositories;
using Octopus.Server.Extensibility.Mediator;
using Octopus.Server.MessageContracts.Features.Kubernetes;
using Octopus.Server.MessageContracts.Features.Kubernetes.ArgoCD;
using Octopus.Server.MessageContracts.Features.Kubernetes.KubernetesTinyTypes;
using Serilog;
using LiveStatusResponse = Octopus.Observability.MessageContracts.Features.Kubernetes.GetResourceResponse;
using KubernetesTinyTypes = Octopus.Server.MessageContracts.Features.Kubernetes.KubernetesTinyTypes;

namespace Octopus.Observability.Features.LiveStatus.ArgoCD
{
    public class GetLiveArgoCDResourceRequestHandler : GetLiveResourceRequestHandlerBase<ArgoCDDesiredResource>, IHandleRequest<GetLiveArgoCDResourceRequest, LiveStatusResponse>
    {
        /// <summary>
        /// Finds Argo CD applications by UID within a gateway on the gateway path, and is also
        /// passed to the helper that resolves the stream connection on the other path.
        /// </summary>
        private readonly IArgoCDApplicationRepository argoCDApplicationRepository;
        private readonly IReadOnlyDocumentStore<ArgoCDGateway, ArgoCDGatewayId> gatewayDocumentStore;
        private readonly Octopus.Observability.Persistence.Repositories.ApplicationInstanceRepository applicationInstanceRepository;
        private readonly IAccessChecker<ViewLiveStatusRequest> accessChecker;
        private readonly IUnaryStreamConnectionManager<Octopus.ArgoCD.Gateway.MessageContracts.GetResourceManifestsResponse, Octopus.ArgoCD.Gateway.MessageContracts.GetResourceManifestsRequest> streamConnectionManager;
        private readonly IReadOnlyDocumentStore<ArgoCDApplicationSourceGitState, ArgoCDApplicationSourceGitStateId> argoCDApplicationSourceGitStateDocumentStore;
        private readonly VerifyArgoCDApplicationHealthFeatureToggle verifyArgoCDApplicationHealthFeatureToggle;
        private readonly Serilog.ILogger logger;
        private readonly NodaTime.IClock clock;
        /// <summary>
        /// Per-instance state set only on the non-gateway path of Handle; the private
        /// TryGetManifest and the final drift check read it after that assignment.
        /// </summary>
        private ArgoCDApplication parentApplication;
        /// <summary>
        /// Paired with parentApplication; while either is null, manifest fetches return null
        /// instead of contacting a gateway.
        /// </summary>
        private Octopus.Server.MessageContracts.Grpc.StreamConnectionId streamConnectionId;

        public GetLiveArgoCDResourceRequestHandler(IArgoCDApplicationRepository argoCDApplicationRepository,
            IReadOnlyDocumentStore<ArgoCDGateway, ArgoCDGatewayId> gatewayDocumentStore,
            ArgoCDDesiredResourceRepository argoCDDesiredResourceRepository,
            AppliedKubernetesMonitoredResourceRepository appliedKubernetesMonitoredResourceRepository,
            ChildKubernetesMonitoredResourceRepository childKubernetesMonitoredResourceRepository,
            Octopus.Observability.Persistence.Repositories.ApplicationInstanceRepository applicationInstanceRepository,
            IAccessChecker<ViewLiveStatusRequest> accessChecker,
            IUnaryStreamConnectionManager<Octopus.ArgoCD.Gateway.MessageContracts.GetResourceManifestsResponse, Octopus.ArgoCD.Gateway.MessageContracts.GetResourceManifestsRequest> streamConnectionManager,
            IReadOnlyDocumentStore<ArgoCDApplicationSourceGitState, ArgoCDApplicationSourceGitStateId> argoCDApplicationSourceGitStateDocumentStore,
            VerifyArgoCDApplicationHealthFeatureToggle verifyArgoCDApplicationHealthFeatureToggle,
            ILogger logger,
            NodaTime.IClock clock)
            : base(argoCDDesiredResourceRepository, appliedKubernetesMonitoredResourceRepository, childKubernetesMonitoredResourceRepository)
        {
            this.argoCDApplicationRepository = argoCDApplicationRepository;
            this.gatewayDocumentStore = gatewayDocumentStore;
            this.applicationInstanceRepository = applicationInstanceRepository;
            this.accessChecker = accessChecker;
            this.streamConnectionManager = streamConnectionManager;
            this.argoCDApplicationSourceGitStateDocumentStore = argoCDApplicationSourceGitStateDocumentStore;
            this.verifyArgoCDApplicationHealthFeatureToggle = verifyArgoCDApplicationHealthFeatureToggle;
            this.logger = logger;
            this.clock = clock;
        }

        public async Task<LiveStatusResponse> Handle(GetLiveArgoCDResourceRequest request, CancellationToken cancellationToken)
        {
            // Runs before any lookup, so a request that fails the check never touches the gateway
            // store or the repositories.
            accessChecker.AssertCanView(new ViewLiveStatusRequest(request.SpaceId, request.ProjectId, request.EnvironmentId, request.TenantId));

            // One instant is taken per request and passed to both the mapper and HandleRequest, so
            // all timestamps in a response agree.
            var now = clock.GetCurrentInstant();

            // A found gateway means the request targets the Argo CD application itself, not a
            // resource inside it.
            var gatewayId = request.SourceId.ToArgoCDGatewayId();
            var gateway = await gatewayDocumentStore.GetOrNullAsync(gatewayId, cancellationToken);

            if (gateway != null)
            {
                // On this path the desired-or-monitored id carries the application's UID, and the
                // lookup is limited to that gateway.
                var uidDesiredResourceId = request.DesiredOrKubernetesMonitoredResourceId.ToDesiredResourceId();
                var application = await argoCDApplicationRepository.TryGetByUid(uidDesiredResourceId.Value, gatewayId, cancellationToken);
                // A missing application raises EntityNotFoundException rather than returning an
                // empty response.
                if (application is null)
                    throw new EntityNotFoundException($"Unable to find ArgoCDApplication with UID {uidDesiredResourceId.Value} in ArgoCD Instance {gatewayId}");

                // The manifest comes from the stored application record, not from a live gateway
                // call.
                var manifestWithSensitiveValues = application.GetManifestAsYaml().ToManifestWithSensitiveValues();
                // The empty sensitive array means nothing in the application manifest is masked.
                var applicationDetailedLiveStatusResource = LiveStatusDetailedResourceMapper.MapArgoCDApplication(
                    application,
                    manifestWithSensitiveValues,
                    new SensitiveStringArray(Array.Empty<string>()),
                    gateway,
                    now);

                // Drift only replaces the sync status; the rest of the mapped resource is left as
                // it is.
                if (await HasGitDrift(application, cancellationToken))
                {
                    LiveStatusDetailedResourceMapper.OverrideSyncStatusToUnknown(applicationDetailedLiveStatusResource);
                }

                return new LiveStatusResponse(applicationDetailedLiveStatusResource);
            }

            // Loaded by the four scope ids of the request and handed to HandleRequest below.
            var applicationInstance = await applicationInstanceRepository.Get(
                request.SpaceId,
                request.ProjectId,
                request.EnvironmentId,
                request.TenantId,
                cancellationToken
            );

            (streamConnectionId, parentApplication) = await ArgoCDResourceGrpcHelpers.GetStreamConnectionIdAndApplication(request.SourceId, argoCDApplicationRepository, gatewayDocumentStore, cancellationToken);

            // The stream connection and parentApplication must be assigned before this call,
            // because the TryGetManifest overrides reached during it read those fields.
            var response = await HandleRequest(request, applicationInstance, now, cancellationToken);

            // Drift is judged on the parent application, so every resource under a drifted
            // application reports Unknown sync.
            if (await HasGitDrift(parentApplication, cancellationToken))
            {
                LiveStatusDetailedResourceMapper.OverrideSyncStatusToUnknown(response.Resource);
            }

            return response;
        }

        /// <summary>
        /// Argo CD desired resources have no sensitive values here, so an empty array is always
        /// returned.
        /// </summary>
        protected override Task<SensitiveStringArray> GetSensitiveValues(ArgoCDDesiredResource desiredResource, CancellationToken cancellationToken)
        {
            return Task.FromResult(new SensitiveStringArray(Array.Empty<string>()));
        }

        /// <summary>
        /// Marks the request as an Applied resource and delegates to the shared fetch.
        /// </summary>
        protected override async Task<KubernetesTinyTypes.ManifestWithSensitiveValues> TryGetManifest(
            PresentKubernetesMonitoredResource resource,
            CancellationToken cancellationToken)
        {
            return await TryGetManifest(builder =>
            {
                builder.WithAppliedResource(resource);
            }, cancellationToken);
        }

        /// <summary>
        /// Same as the applied overload, but the request is marked as a Child resource.
        /// </summary>
        protected override async Task<KubernetesTinyTypes.ManifestWithSensitiveValues> TryGetManifest(
            ChildKubernetesMonitoredResource resource,
            CancellationToken cancellationToken)
        {
            return await TryGetManifest(builder =>
            {
                builder.WithChildResource(resource);
            }, cancellationToken);
        }

        /// <summary>
        /// True only when the toggle is on, at least one Git source state for the application is
        /// OutOfSync, and reducing the application's mapped sync status with GitDrift yields GitDrift.
        /// An application with no stored Git states, or none OutOfSync, returns false.
        /// </summary>
        async Task<bool> HasGitDrift(ArgoCDApplication application, CancellationToken cancellationToken)
        {
            // With the toggle off, no Git state query is made.
            if (!await verifyArgoCDApplicationHealthFeatureToggle.IsEnabled(cancellationToken))
                return false;

            // Only the status code is projected, since that is all the check below reads.
            var allKnownGitStates = await argoCDApplicationSourceGitStateDocumentStore.Query()
                .Where(gs => gs.ArgoCDApplicationId == application.Id)
                .Select(gs => new { gs.GitSyncStatusCode })
                .ToListAsync(cancellationToken);
            // All returns true on an empty list, so an application with no stored Git states
            // returns false here.
            if (allKnownGitStates.All(gs => gs.GitSyncStatusCode != ArgoCDGitSyncStatusCode.OutOfSync))
                return false;

            // Whether GitDrift wins depends on the reducer's precedence: if the mapped application
            // status outranks GitDrift, the reduction returns that status and the method returns
            // false.
            var syncStatus = ArgoCDStatusMapper.MapArgoCDApplicationSyncStatus(application.SyncStatusCode);

            return SyncStatusReducer.Reduce([
                syncStatus,
                Observability.Models.SyncStatusCode.GitDrift
            ]) == Observability.Models.SyncStatusCode.GitDrift;
        }

        private async Task<KubernetesTinyTypes.ManifestWithSensitiveValues> TryGetManifest(Action<GetResourceManifestsRequestBuilder> builderAction, CancellationToken cancellationToken)
        {
            // Both fields are null on the gateway path or when no connection was resolved; callers
            // get null instead of an exception.
            if (parentApplication is null || streamConnectionId is null)
            {
                return null;
            }

            // The builder carries the application's name, namespace and project; the action adds
            // the resource identity and type.
            var builder = new GetResourceManifestsRequestBuilder(parentApplication);
            builderAction(builder);
            var request = builder.Build();

            Octopus.ArgoCD.Gateway.MessageContracts.GetResourceManifestsResponse response;
            try
            {
                // A single request/response over the gateway's stream connection.
                response = await streamConnectionManager.SendUnaryMessage(streamConnectionId, request, cancellationToken);
            }
            catch (StreamConnectionNotFoundException ex)
            {
                // A missing connection is logged and gives null, so the request still returns
                // without a live manifest instead of failing.
                logger.Warning(ex, "Failed to retrieve manifests from Argo CD Gateway with connection id {StreamConnectionId}. This could because the gateway is not running or is out of date.", streamConnectionId);
                return null;
            }

            // The gateway returns the live manifest as JSON; it is converted to YAML before being
            // wrapped.
            var yamlManifest = JsonManifestToYamlConverter.JsonToYaml(response.LiveManifest);
            return yamlManifest.ToManifestWithSensitiveValues();
        }
    }
}
