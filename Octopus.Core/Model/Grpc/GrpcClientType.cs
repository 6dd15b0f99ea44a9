namespace Octopus.Core.Model.Grpc;

/// <summary>What connects to the server's gRPC services as a client.</summary>
public enum GrpcClientType
{
    KubernetesMonitor,
    ArgoCDGateway,
}
