using Octopus.Data.Model;
using Octopus.Server.MessageContracts.Features.Kubernetes.ArgoCD;
using Octopus.Server.MessageContracts.Features.Spaces;
using Octopus.Server.MessageContracts.Grpc;

namespace Octopus.Core.Model.Kubernetes.ArgoCD;

/// <summary>An Argo CD gateway: the agent beside an Argo CD instance, which connects as a gRPC client.</summary>
public class ArgoCDGateway(ArgoCDGatewayId id, SpaceId spaceId, GrpcClientId grpcClientId) : IId<ArgoCDGatewayId>
{
    public ArgoCDGatewayId Id { get; } = id;
    public SpaceId SpaceId { get; } = spaceId;
    public GrpcClientId GrpcClientId { get; } = grpcClientId;
    /// <summary>The address of the Argo CD instance's web UI, when known.</summary>
    public System.Uri? WebUIUri { get; set; }
}
