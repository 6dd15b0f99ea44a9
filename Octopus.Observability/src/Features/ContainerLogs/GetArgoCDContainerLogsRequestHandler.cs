/*
 * Serves container logs for a pod managed by an Argo CD application by asking the application's
 * gateway over its gRPC stream connection. The handler first asserts live-status view access for
 * the request's space, project, environment and tenant, then confirms that the requested resource
 * is recorded under that scope's application instance. Next it loads the Argo CD application named
 * by the source ID and the gateway it belongs to. It builds a GetPodLogsRequest from both of these
 * and the request's pod details, and sends it as a single request and response message. The
 * returned entries become ContainerLogLineResource values, and a missing gateway connection
 * becomes a user-facing DomainException.
 */
using NodaTime.Serialization.Protobuf;
using Octopus.ArgoCD.Gateway.MessageContracts;
using Octopus.Core.Grpc.Stream;
using Octopus.Core.Model.Exceptions;
using Octopus.Core.Persistence;
using Octopus.Core.Security.Permissions;
using Octopus.Core.Security.Restrictions.ModelRestrictionMap.Observability;
using Octopus.Observability.MessageContracts.Features.ContainerLogs;
using Octopus.Observability.MessageContracts.Features.Kubernetes;
using Octopus.Observability.Persistence.Repositories;
using Octopus.Server.Extensibility.Mediator;
using Octopus.Server.MessageContracts.Features.Kubernetes.ArgoCD;
using Octopus.TinyTypes;
using Octopus.Server.MessageContracts.Grpc;

namespace Octopus.Observability.Features.ContainerLogs;


public class GetArgoCDContainerLogsRequestHandler : IHandleRequest<GetArgoCDContainerLogsRequest, GetArgoCDContainerLogsResponse>
{
    private readonly IReadOnlyDocumentStore<Core.Model.Kubernetes.ArgoCD.ArgoCDApplication, ArgoCDApplicationId> applicationDocumentStore;
    private readonly IReadOnlyDocumentStore<Core.Model.Kubernetes.ArgoCD.ArgoCDGateway, ArgoCDGatewayId> gatewayDocumentStore;
    private readonly IAccessChecker<ViewLiveStatusRequest> accessChecker;
    private readonly IUnaryStreamConnectionManager<GetPodLogsResponse, GetPodLogsRequest> podLogConnectionManager;
    private readonly IApplicationInstanceRepository applicationInstanceRepository;
    private readonly IAppliedKubernetesMonitoredResourceRepository appliedKubernetesMonitoredResourceRepository;
    private readonly IChildKubernetesMonitoredResourceRepository childKubernetesMonitoredResourceRepository;

    public GetArgoCDContainerLogsRequestHandler(IReadOnlyDocumentStore<Core.Model.Kubernetes.ArgoCD.ArgoCDApplication, ArgoCDApplicationId> applicationDocumentStore, 
        IReadOnlyDocumentStore<Core.Model.Kubernetes.ArgoCD.ArgoCDGateway, ArgoCDGatewayId> gatewayDocumentStore, 
        IAccessChecker<ViewLiveStatusRequest> accessChecker, 
        IUnaryStreamConnectionManager<GetPodLogsResponse, GetPodLogsRequest> podLogConnectionManager,
        IApplicationInstanceRepository applicationInstanceRepository,
        IAppliedKubernetesMonitoredResourceRepository appliedKubernetesMonitoredResourceRepository,
        IChildKubernetesMonitoredResourceRepository childKubernetesMonitoredResourceRepository)
    {
        this.applicationDocumentStore = applicationDocumentStore;
        this.gatewayDocumentStore = gatewayDocumentStore;
        this.accessChecker = accessChecker;
        this.podLogConnectionManager = podLogConnectionManager;
        this.applicationInstanceRepository = applicationInstanceRepository;
        this.appliedKubernetesMonitoredResourceRepository = appliedKubernetesMonitoredResourceRepository;
        this.childKubernetesMonitoredResourceRepository = childKubernetesMonitoredResourceRepository;
    }
    
    public async Task<GetArgoCDContainerLogsResponse> Handle(GetArgoCDContainerLogsRequest request, CancellationToken cancellationToken)
    {
        accessChecker.AssertCanView(new ViewLiveStatusRequest(request.SpaceId, request.ProjectId, request.EnvironmentId, request.TenantId));

        // The access check covers the request's scope only: the resource is looked up under that
        // scope's application instance and this source, so an application of another project or
        // space is not found.
        var applicationInstance = await applicationInstanceRepository.Get(request.SpaceId, request.ProjectId, request.EnvironmentId, request.TenantId, cancellationToken);
        // The ID may name either an applied (desired) resource or a child resource found under it;
        // the applied lookup runs first, and the child lookup is made only when that returns null.
        if (await appliedKubernetesMonitoredResourceRepository.TryGet(applicationInstance.Id, request.SourceId, request.DesiredOrKubernetesMonitoredResourceId.ToDesiredResourceId(), cancellationToken) == null)
            await childKubernetesMonitoredResourceRepository.Get(applicationInstance.Id, request.SourceId, request.DesiredOrKubernetesMonitoredResourceId.ToKubernetesMonitoredResourceId(), cancellationToken);

        // The source ID is reinterpreted as an Argo CD application ID, and the application's
        // ArgoCDGatewayId picks the gateway whose connection carries the request.
        var application = await applicationDocumentStore.GetAsync(request.SourceId.ToArgoCDApplicationId(), cancellationToken);
        var gateway = await gatewayDocumentStore.GetAsync(application.ArgoCDGatewayId, cancellationToken);

        // A fresh GUID gives each call its own RequestId, and PreviousContainer is passed straight
        // through from ShowPreviousContainer.
        var grpcRequest = new GetPodLogsRequest
        {
            RequestId = Guid.NewGuid().ToString(),
            ApplicationName = application.Name,
            ApplicationProject = application.ProjectName.Value,
            ApplicationNamespace = application.KubernetesNamespace.Value,
            ResourceNamespace = request.PodNamespace.Value,
            PodName = request.PodName,
            ContainerName = request.ContainerName,
            PreviousContainer = request.ShowPreviousContainer
        };
        try
        {
            // The connection is located by the gateway's gRPC client ID; a gateway with no open
            // connection surfaces as StreamConnectionNotFoundException.
            var response = await podLogConnectionManager
                .SendUnaryMessage(StreamConnectionId.FromGrpcClientId(gateway.GrpcClientId), grpcRequest, cancellationToken);

            // Each protobuf Timestamp is converted to a NodaTime Instant, and the entries keep the
            // order in which the gateway sent them.
            return new GetArgoCDContainerLogsResponse(response.Entries
                .Select(r => new ContainerLogLineResource(r.Timestamp.ToInstant(), r.Message)).ToArray());
        }
        catch (StreamConnectionNotFoundException)
        {
            // Only the missing-connection case is translated here; any other exception from the
            // send propagates unchanged.
            throw new DomainException("Failed to load container logs. Check that your Argo CD gateway is healthy and running the latest version.");
        }
    }
}
