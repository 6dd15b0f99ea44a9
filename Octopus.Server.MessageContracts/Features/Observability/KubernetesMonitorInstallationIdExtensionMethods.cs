using System.Diagnostics.CodeAnalysis;
using Octopus.Server.MessageContracts.Grpc;

namespace Octopus.Server.MessageContracts.Features.Observability;

public static class KubernetesMonitorInstallationIdExtensionMethods
{
    [return: NotNullIfNotNull(nameof(value))]
    public static KubernetesMonitorInstallationId? ToKubernetesMonitorInstallationId(this string? value) => value == null ? null : new KubernetesMonitorInstallationId(value);

    /// <summary>A monitor connects as the gRPC client named by its installation id.</summary>
    public static GrpcClientId ToGrpcClientId(this KubernetesMonitorInstallationId value) => new(value.Value);
}
