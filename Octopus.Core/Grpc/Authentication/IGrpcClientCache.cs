using Octopus.Server.MessageContracts.Grpc;

namespace Octopus.Core.Grpc.Authentication;

/// <summary>The gRPC clients whose authentication the server has looked up, kept to authenticate their next calls.</summary>
public interface IGrpcClientCache
{
    void Remove(GrpcClientId clientId);
}
