/*
 * Wraps a string as a KubernetesResourceHealthStatus; null gives null, and each call builds a new
 * instance, even for a string matching the shared Stale value.
 */
using System.Diagnostics.CodeAnalysis;

namespace Octopus.Server.MessageContracts.Features.Kubernetes.KubernetesTinyTypes;

public static class KubernetesResourceHealthStatusExtensionMethods
{
    [return: NotNullIfNotNull(nameof(value))]
    public static KubernetesResourceHealthStatus? ToKubernetesResourceHealthStatus(this string? value) => value == null ? null : new KubernetesResourceHealthStatus(value);
}
