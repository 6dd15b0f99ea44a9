using Octopus.Data.Model;

namespace Octopus.Core.Model.Configuration;

/// <summary>The certificate the server's gRPC services present; one for the whole server.</summary>
public class GrpcCertificateConfiguration(string thumbprint) : IId<string>
{
    public const string SingletonId = "grpc-certificate";

    public string Id => SingletonId;
    public string Thumbprint { get; } = thumbprint;
}
