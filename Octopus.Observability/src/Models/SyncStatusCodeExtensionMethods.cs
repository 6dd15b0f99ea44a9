/*
 * Converts a sync status code to a Kubernetes sync status by way of its ToString text.
 */
using Octopus.Server.MessageContracts.Features.Kubernetes.KubernetesTinyTypes;

namespace Octopus.Observability.Models;

public static class SyncStatusCodeExtensionMethods
{
    public static KubernetesResourceSyncStatus ToKubernetesResourceSyncStatus(this SyncStatusCode value)
        => value.ToString().ToKubernetesResourceSyncStatus();
}
