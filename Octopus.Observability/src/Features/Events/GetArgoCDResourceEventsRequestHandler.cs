/*
 * Fetches Kubernetes events for a resource reached through an Argo CD source by sending one
 * request to that source's Argo CD gateway over a gRPC stream connection and waiting for its
 * reply. Handle first checks that the caller can view live status. It then tries to read the
 * requested id as an Argo CD application on the gateway named by the source id. Only when no
 * gateway document exists for that id does it fall back to looking up the monitored resource under
 * the request's application instance. Both paths build the gateway request with
 * GetArgoCDResourceEventsRequestBuilder and pass it to GetResponse, which maps the gateway's event
 * items into a complete response.
 */
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using NodaTime.Serialization.Protobuf;
using Octopus.Core.Features.Kubernetes.ArgoCD;
using Octopus.Core.Grpc.Stream;
using Octopus.Core.Model.Exceptions;
using Octopus.Core.Model.Kubernetes.ArgoCD;
using Octopus.Core.Persistence;
using Octopus.Core.Security.Permissions;
using Octopus.Core.Security.Restrictions.ModelRestrictionMap.Observability;
using Octopus.Observability.Features.LiveStatus.ArgoCD;
using Octopus.Observability.MessageContracts.Features.Events;
using Octopus.Observability.MessageContracts.Features.Kubernetes;
using Octopus.Observability.Persistence.Repositories;
using Octopus.Server.Extensibility.Mediator;
using Octopus.Server.MessageContracts.Features.Kubernetes.ArgoCD;
using Octopus.Server.MessageContracts.Grpc;
using Octopus.TinyTypes;
using ArgoCDApplicationId = Octopus.Server.MessageContracts.Features.Kubernetes.ArgoCD.ArgoCDApplicationId;
using GatewayGetResourceEventsRequest = Octopus.ArgoCD.Gateway.MessageContracts.GetResourceEventsRequest;
using GatewayGetResourceEventsResponse = Octopus.ArgoCD.Gateway.MessageContracts.GetResourceEventsResponse;

namespace Octopus.Observability.Features.Events;

public class GetArgoCDResourceEventsRequestHandler : IHandleRequest<GetArgoCDResourceEventsRequest, GetResourceEventsResponse>
{
    /// <summary>
    /// Sends one request to the gateway stream named by a StreamConnectionId and awaits its single
    /// reply.
    /// </summary>
    readonly IUnaryStreamConnectionManager<GatewayGetResourceEventsResponse, GatewayGetResourceEventsRequest> connectionManager;

    readonly IArgoCDApplicationRepository argoCDApplicationRepository;

    readonly IReadOnlyDocumentStore<ArgoCDGateway, ArgoCDGatewayId> gatewayDocumentStore;

    readonly IAccessChecker<ViewLiveStatusRequest> accessChecker;

    readonly IApplicationInstanceRepository applicationInstanceRepository;

    readonly IAppliedKubernetesMonitoredResourceRepository appliedKubernetesMonitoredResourceRepository;

    readonly IChildKubernetesMonitoredResourceRepository childKubernetesMonitoredResourceRepository;

    public GetArgoCDResourceEventsRequestHandler(
        IArgoCDApplicationRepository argoCDApplicationRepository,
        IReadOnlyDocumentStore<ArgoCDGateway, ArgoCDGatewayId> gatewayDocumentStore,
        IAppliedKubernetesMonitoredResourceRepository appliedKubernetesMonitoredResourceRepository,
        IChildKubernetesMonitoredResourceRepository childKubernetesMonitoredResourceRepository,
        IApplicationInstanceRepository applicationInstanceRepository,
        IAccessChecker<ViewLiveStatusRequest> accessChecker,
        IUnaryStreamConnectionManager<GatewayGetResourceEventsResponse, GatewayGetResourceEventsRequest> connectionManager
    )
    {
        this.connectionManager = connectionManager;
        this.argoCDApplicationRepository = argoCDApplicationRepository;
        this.gatewayDocumentStore = gatewayDocumentStore;
        this.accessChecker = accessChecker;
        this.applicationInstanceRepository = applicationInstanceRepository;
        this.appliedKubernetesMonitoredResourceRepository = appliedKubernetesMonitoredResourceRepository;
        this.childKubernetesMonitoredResourceRepository = childKubernetesMonitoredResourceRepository;
    }

    public async Task<GetResourceEventsResponse> Handle(GetArgoCDResourceEventsRequest request, CancellationToken cancellationToken)
    {
        // The view check comes before any document, repository or gateway lookup, so it covers
        // both paths below.
        accessChecker.AssertCanView(new ViewLiveStatusRequest(request.SpaceId, request.ProjectId, request.EnvironmentId, request.TenantId));

        // We want to check if this request is for an ArgoCD resource first because it is more specific and avoids having to call into the
        // database to grab the resource to determine if it is an ArgoCD resource
        var setEventsForArgoCDApplicationResponse = await GetEventsForArgoCDApplication(request, cancellationToken);
        // A null result here means only that no gateway document matched the source id; a gateway
        // that exists but fails still surfaces as an exception from GetResponse.
        if (setEventsForArgoCDApplicationResponse != null)
        {
            return setEventsForArgoCDApplicationResponse;
        }

        return await GetEventsForResource(request, cancellationToken);
    }

    async Task<GetResourceEventsResponse?> GetEventsForArgoCDApplication(GetArgoCDResourceEventsRequest request, CancellationToken cancellationToken)
    {
        // The request's source id is read directly as a gateway id, and a failed lookup is what
        // marks the request as not being for an Argo CD application.
        var argoCDGatewayId = request.SourceId.ToArgoCDGatewayId();
        var gateway = await gatewayDocumentStore.GetOrNullAsync(argoCDGatewayId, cancellationToken);
        if (gateway is null) return null;

        var gatewayStreamConnectionId = StreamConnectionId.FromGrpcClientId(gateway.GrpcClientId);
        // The same combined id is read here as a desired resource id, and its value is used as the
        // application UID on that gateway.
        var desiredResourceId = request.DesiredOrKubernetesMonitoredResourceId.ToDesiredResourceId();
        var argoCDApplication = await argoCDApplicationRepository.GetByUid(desiredResourceId.Value, argoCDGatewayId, cancellationToken);
        var requestBuilder = new GetArgoCDResourceEventsRequestBuilder(argoCDApplication);

        GatewayGetResourceEventsRequest getResourceEventsRequest = requestBuilder.Build();
        return await GetResponse(gatewayStreamConnectionId, getResourceEventsRequest, cancellationToken);
    }

    async Task<GetResourceEventsResponse> GetEventsForResource(GetArgoCDResourceEventsRequest request, CancellationToken cancellationToken)
    {
        // The application instance is found from the space, project, environment and tenant, and
        // its id scopes both monitored resource lookups below.
        var applicationInstance = await applicationInstanceRepository.Get(request.SpaceId, request.ProjectId, request.EnvironmentId, request.TenantId, cancellationToken);

        // TryGet can return null, which means the id is not a root applied resource; in that case
        // the id is read again as a child monitored resource id.
        var rootParentResource = await appliedKubernetesMonitoredResourceRepository.TryGet(
            applicationInstance.Id,
            request.SourceId,
            request.DesiredOrKubernetesMonitoredResourceId.ToDesiredResourceId(),
            cancellationToken);

        var (gatewayStreamConnectionId, argoCDApplication) = await ArgoCDResourceGrpcHelpers.GetStreamConnectionIdAndApplication(request.SourceId, argoCDApplicationRepository, gatewayDocumentStore, cancellationToken);
        var requestBuilder = new GetArgoCDResourceEventsRequestBuilder(argoCDApplication);

        // A null root leads to the child lookup, and a present root resource is passed to the
        // builder. Any other non-null root type has nothing the builder can use, so it is reported
        // as not found.
        switch (rootParentResource)
        {
            case null:
                var childResource = await childKubernetesMonitoredResourceRepository.Get(applicationInstance.Id, request.SourceId, request.DesiredOrKubernetesMonitoredResourceId.ToKubernetesMonitoredResourceId(), cancellationToken);
                requestBuilder.WithChildResource(childResource);
                break;
            case Models.PresentKubernetesMonitoredResource presentResource:
                requestBuilder.WithPresentResource(presentResource);
                break;
            default:
                throw new EntityNotFoundException("No Kubernetes Monitored Resource information found");
        }

        GatewayGetResourceEventsRequest getResourceEventsRequest = requestBuilder.Build();
        return await GetResponse(gatewayStreamConnectionId, getResourceEventsRequest, cancellationToken);
    }

    async Task<GetResourceEventsResponse> GetResponse(
        StreamConnectionId streamConnectionId,
        GatewayGetResourceEventsRequest request,
        CancellationToken cancellationToken)
    {
        GatewayGetResourceEventsResponse result;
        try
        {
            result = await connectionManager.SendUnaryMessage(streamConnectionId, request, cancellationToken);
        }
        catch (StreamConnectionNotFoundException)
        {
            // A missing stream connection usually means the gateway is not connected, so it
            // becomes a DomainException with a message the user can act on.
            throw new DomainException("Failed to load events. Check that your Argo CD gateway is healthy and running the latest version.");
        }

        // Protobuf timestamps become NodaTime instants, the manifest field is always empty for
        // gateway events, and true marks the response complete because this single reply holds
        // every event and there is no session to poll.
        return new GetResourceEventsResponse(
            result.Items.Select(ei => new KubernetesEventResource(
                    ei.FirstObservedTime.ToInstant(),
                    ei.LastObservedTime.ToInstant(),
                    ei.Count,
                    ei.Action,
                    ei.Reason,
                    ei.Note,
                    ei.ReportingController,
                    ei.ReportingInstance,
                    ei.Type,
                    string.Empty
                )
            ).ToList(),
            true
        );
    }
}
