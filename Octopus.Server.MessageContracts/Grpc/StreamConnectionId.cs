using Octopus.Server.MessageContracts.Features.Observability;
using Octopus.TinyTypes;

namespace Octopus.Server.MessageContracts.Grpc;

/// <summary>The stream an agent or gateway holds open to the server, named by the gRPC client that holds it.</summary>
public class StreamConnectionId : CaseInsensitiveStringTinyType
{
    public StreamConnectionId(string value) : base(value)
    {
    }

    public static StreamConnectionId FromGrpcClientId(GrpcClientId clientId) => new(clientId.Value);

    public static StreamConnectionId FromKubernetesMonitorInstallationId(KubernetesMonitorInstallationId installationId) => new(installationId.Value);
}
