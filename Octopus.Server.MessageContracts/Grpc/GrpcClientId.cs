using Octopus.TinyTypes;

namespace Octopus.Server.MessageContracts.Grpc;

/// <summary>The id of a client connected over gRPC.</summary>
public class GrpcClientId : CaseInsensitiveStringTinyType, IIdTinyType
{
    public GrpcClientId(string value) : base(value)
    {
    }
}
