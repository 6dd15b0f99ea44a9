/*
 * Wraps a string as a KubernetesNamespace; a null string gives null, and the attribute tells
 * nullable analysis that non-null input gives a non-null result.
 */
using System.Diagnostics.CodeAnalysis;

namespace Octopus.Server.MessageContracts.Features.Kubernetes.KubernetesTinyTypes;

public static class KubernetesNamespaceExtensionMethods
{
    [return: NotNullIfNotNull(nameof(value))]
    public static KubernetesNamespace? ToKubernetesNamespace(this string? value) => value == null ? null : new KubernetesNamespace(value);
}
