/*
 * Serves the live status of a single Kubernetes resource. Handle checks view rights, loads the
 * application instance for the request's space, project, environment and tenant, reads the clock
 * once, and passes these to the inherited HandleRequest. The base class does the lookup and calls
 * back here for a deployment's sensitive values and for the manifests of applied and child
 * resources, both read by attachment key.
 */
using Octopus.Server.MessageContracts;
using Octopus.Core.Features.Kubernetes;
using Octopus.Core.Model.Kubernetes;
using Octopus.Core.Persistence;
using Octopus.Core.Security.Permissions;
using Octopus.Core.Security.Restrictions.ModelRestrictionMap.Observability;
using Octopus.Observability.MessageContracts.Features.Kubernetes;
using Octopus.Observability.Models;
using Octopus.Observability.Persistence.Repositories;
using Octopus.Server.Extensibility.Mediator;
using Octopus.Server.MessageContracts.Features.Kubernetes.KubernetesTinyTypes;
using NodaTime;

namespace Octopus.Observability.Features.LiveStatus;

public class GetLiveKubernetesResourceRequestHandler : GetLiveResourceRequestHandlerBase<KubernetesDesiredResource>, IHandleRequest<GetLiveKubernetesResourceRequest, GetResourceResponse>
{
    readonly ApplicationInstanceRepository applicationInstanceRepository;
    readonly IManifestRepository manifestRepository;
    readonly IAccessChecker<ViewLiveStatusRequest> accessChecker;
    readonly IReadOnlyDocumentStore<KubernetesExecutionSensitiveValues, KubernetesExecutionSensitiveValuesId> sensitiveValuesDocumentStore;
    readonly IClock clock;

    /// <summary>
    /// The desired, applied and child resource repositories go to the base class, which does the
    /// lookups; the rest serve the overrides and Handle.
    /// </summary>
    public GetLiveKubernetesResourceRequestHandler(
        KubernetesDesiredResourceRepository kubernetesDesiredResourceRepository,
        AppliedKubernetesMonitoredResourceRepository appliedKubernetesMonitoredResourceRepository,
        ChildKubernetesMonitoredResourceRepository childKubernetesMonitoredResourceRepository,
        ApplicationInstanceRepository applicationInstanceRepository,
        IManifestRepository manifestRepository,
        IAccessChecker<ViewLiveStatusRequest> accessChecker,
        IReadOnlyDocumentStore<KubernetesExecutionSensitiveValues, KubernetesExecutionSensitiveValuesId> sensitiveValuesDocumentStore,
        IClock clock) : base(kubernetesDesiredResourceRepository, appliedKubernetesMonitoredResourceRepository, childKubernetesMonitoredResourceRepository)
    {
        this.applicationInstanceRepository = applicationInstanceRepository;
        this.manifestRepository = manifestRepository;
        this.accessChecker = accessChecker;
        this.sensitiveValuesDocumentStore = sensitiveValuesDocumentStore;
        this.clock = clock;
    }

    public async Task<GetResourceResponse> Handle(GetLiveKubernetesResourceRequest request, CancellationToken cancellationToken)
    {
        // The check runs before any repository read, so the application instance is loaded only
        // after view rights for that exact scope are asserted.
        accessChecker.AssertCanView(new ViewLiveStatusRequest(request.SpaceId, request.ProjectId, request.EnvironmentId, request.TenantId));

        var applicationInstance =
            await applicationInstanceRepository.Get(request.SpaceId, request.ProjectId, request.EnvironmentId, request.TenantId, cancellationToken);
        // The instant is taken once here and passed down, so every mapped resource and child in
        // one response is judged against the same time.
        var now = clock.GetCurrentInstant();
        return await HandleRequest(request, applicationInstance, now, cancellationToken);
    }

    protected override async Task<SensitiveStringArray> GetSensitiveValues(KubernetesDesiredResource desiredResource, CancellationToken cancellationToken)
    {
        // Sensitive values are keyed by the desired resource's DeploymentId; for a child resource
        // the base passes its root parent's desired resource, so the child shares that
        // deployment's values.
        return (await sensitiveValuesDocumentStore.GetSensitiveValues(desiredResource.DeploymentId, cancellationToken)).SensitiveValues;
    }

    protected override async Task<ManifestWithSensitiveValues?> TryGetManifest(PresentKubernetesMonitoredResource resource, CancellationToken cancellationToken)
    {
        // The result may be null; the base still maps the resource, handing the mapper a null
        // manifest.
        return await manifestRepository.TryGetManifest(resource.GetManifestAttachmentKey(), cancellationToken);
    }

    protected override async Task<ManifestWithSensitiveValues?> TryGetManifest(ChildKubernetesMonitoredResource resource, CancellationToken cancellationToken)
    {
        return await manifestRepository.TryGetManifest(resource.GetManifestAttachmentKey(), cancellationToken);
    }
}
