/*
 * Wraps a string as a KubernetesResourceName; null gives null, and a non-null string is wrapped as
 * is, with the attribute telling nullable analysis so.
 */
using System.Diagnostics.CodeAnalysis;

namespace Octopus.Server.MessageContracts.Features.Kubernetes.KubernetesTinyTypes;

public static class KubernetesResourceNameExtensionMethods
{
    [return: NotNullIfNotNull(nameof(value))]
    public static KubernetesResourceName? ToKubernetesResourceName(this string? value) => value == null ? null : new KubernetesResourceName(value);
}
