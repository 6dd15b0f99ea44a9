/*
 * Wraps a string as a KubernetesResourceSyncStatus; null gives null, and any other string becomes
 * a new instance without being checked against known statuses.
 */
using System.Diagnostics.CodeAnalysis;

namespace Octopus.Server.MessageContracts.Features.Kubernetes.KubernetesTinyTypes;

public static class KubernetesResourceSyncStatusExtensionMethods
{
    [return: NotNullIfNotNull(nameof(value))]
    public static KubernetesResourceSyncStatus? ToKubernetesResourceSyncStatus(this string? value) => value == null ? null : new KubernetesResourceSyncStatus(value);
}
