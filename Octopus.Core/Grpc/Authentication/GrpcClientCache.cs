// Stand-in: the server's gRPC services (which authenticate the monitors and gateways and cache
// their clients) are not run here, so no client is ever cached and removing one finds nothing.
using Octopus.Server.MessageContracts.Grpc;

namespace Octopus.Core.Grpc.Authentication;

public class GrpcClientCache : IGrpcClientCache
{
    public void Remove(GrpcClientId clientId)
    {
    }
}
