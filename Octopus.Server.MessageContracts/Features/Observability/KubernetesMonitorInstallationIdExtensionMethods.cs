using System.Diagnostics.CodeAnalysis;

namespace Octopus.Server.MessageContracts.Features.Observability;

public static class KubernetesMonitorInstallationIdExtensionMethods
{
    [return: NotNullIfNotNull(nameof(value))]
    public static KubernetesMonitorInstallationId? ToKubernetesMonitorInstallationId(this string? value) => value == null ? null : new KubernetesMonitorInstallationId(value);
}
