/*
 * Turns a resource source id into the Argo CD application it names and the gRPC stream connection
 * of the gateway that application belongs to. GetStreamConnectionIdAndApplication loads the
 * application and then looks up its gateway's gRPC client id.
 * GetStreamConnectionIdAndRequestBuilder reuses that lookup and adds a manifests request builder
 * made from the same application.
 */
using System.Linq.Expressions;
using Octopus.Core.Extensions;
using Octopus.Core.Features.Kubernetes.ArgoCD;
using Octopus.Core.Model.Kubernetes.ArgoCD;
using Octopus.Core.Persistence;
using Octopus.Observability.MessageContracts.Features.Kubernetes;
using Octopus.Server.MessageContracts.Features.Kubernetes.ArgoCD;
using Octopus.Server.MessageContracts.Grpc;

namespace Octopus.Observability.Features.LiveStatus.ArgoCD;

public static class ArgoCDResourceGrpcHelpers
{
    /// <summary>
    /// Yields the same stream connection as GetStreamConnectionIdAndApplication, but returns a
    /// request builder made from the loaded application in place of the application itself.
    /// </summary>
    public static async Task<(StreamConnectionId streamConnectionId, GetResourceManifestsRequestBuilder requestBuilder)> GetStreamConnectionIdAndRequestBuilder(
        ResourceSourceId sourceId,
        IArgoCDApplicationRepository applicationRepository,
        IReadOnlyDocumentStore<ArgoCDGateway, ArgoCDGatewayId> gatewayDocumentStore,
        CancellationToken cancellationToken)
    {
        var (streamConnectionId, application) = await GetStreamConnectionIdAndApplication(sourceId, applicationRepository, gatewayDocumentStore, cancellationToken);
        var requestBuilder = new GetResourceManifestsRequestBuilder(application);
        return (streamConnectionId, requestBuilder);
    }

    public static async Task<(StreamConnectionId streamConnectionId, ArgoCDApplication application)> GetStreamConnectionIdAndApplication(
        ResourceSourceId sourceId,
        IArgoCDApplicationRepository applicationRepository,
        IReadOnlyDocumentStore<ArgoCDGateway, ArgoCDGatewayId> gatewayDocumentStore,
        CancellationToken cancellationToken)
    {
        var applicationId = sourceId.ToArgoCDApplicationId();
        var application = await applicationRepository.Get(applicationId, cancellationToken);
        // The application has to be loaded first, because its ArgoCDGatewayId is what selects the
        // gateway whose connection is returned.
        var streamConnectionId = await GetStreamConnectionId(application, gatewayDocumentStore, cancellationToken);

        return (streamConnectionId, application);
    }

    static async Task<StreamConnectionId> GetStreamConnectionId(
        ArgoCDApplication application,
        IReadOnlyDocumentStore<ArgoCDGateway, ArgoCDGatewayId> gatewayDocumentStore,
        CancellationToken cancellationToken)
    {
        // Only the gateway's GrpcClientId is read. SingleAsync expects exactly one gateway to
        // match the application's gateway id.
        var gatewayId = await gatewayDocumentStore
            .Query()
            .Where(gateway => gateway.Id == application.ArgoCDGatewayId)
            .Select(gateway => gateway.GrpcClientId)
            .SingleAsync(cancellationToken);

        // The gateway's gRPC client id becomes the stream connection id used to reach that
        // gateway.
        var streamConnectionId = StreamConnectionId.FromGrpcClientId(gatewayId);
        return streamConnectionId;
    }
}
