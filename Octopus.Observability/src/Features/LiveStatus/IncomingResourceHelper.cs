/*
 * Writes one batch of Kubernetes monitor results into storage. Present, missing and unknown
 * resources go to the applied-resource repository, and child resources go to the child-resource
 * repository. Each item is converted from its message-contract shape into an update record: group,
 * version and kind are rebuilt as model types, and status codes are converted through extension
 * methods. Manifests of present and child resources are parsed, normalized and reserialized before
 * they are stored. Writes are awaited one at a time in the order present, missing, unknown,
 * children, so an exception from any write stops all the writes after it.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Octopus.Core.Features.Kubernetes;
using Octopus.Core.Features.Kubernetes.ManifestSanitizers;
using Octopus.Observability.MessageContracts.Features.Kubernetes;
using Octopus.Observability.Models;
using Octopus.Observability.Persistence.Repositories;
using Octopus.Server.MessageContracts.Features.Kubernetes.KubernetesTinyTypes;

namespace Octopus.Observability.Features.LiveStatus;

public static class IncomingResourceHelper
{
    /// <summary>
    /// Every write is tagged as coming from the Kubernetes monitor and with the given application instance and resource source.
    /// Empty collections simply skip their loop.
    /// </summary>
    public static async Task UpsertAll(AppliedKubernetesMonitoredResourceRepository appliedResourceRepository,
        ChildKubernetesMonitoredResourceRepository childResourceRepository,
        ICollection<PresentMonitoredResourceResource> presentMonitoredResources,
        ICollection<ChildMonitoredResourceResource> childMonitoredResources,
        ICollection<MissingMonitoredResourceResource> missingMonitoredResources,
        ICollection<UnknownMonitoredResourceResource> unknownMonitoredResources,
        ManifestNormalizer manifestNormalizer,
        ApplicationInstanceId applicationInstanceId,
        ResourceSourceId resourceSourceId,
        CancellationToken cancellationToken)
    {
        // Only present resources carry both the desired-resource id and the observed resource id,
        // along with a manifest and the sync status's JSON patch.
        foreach (var presentResource in presentMonitoredResources)
        {
            await appliedResourceRepository.UpsertImmediately(
                AppliedResourceUpdate.ForPresentResource(
                    presentResource.DesiredResourceId,
                    presentResource.ResourceId,
                    presentResource.Name,
                    presentResource.KubernetesNamespace,
                    new GroupVersionKind(presentResource.GroupVersionKind.Group, presentResource.GroupVersionKind.Version, presentResource.GroupVersionKind.Kind),
                    new HealthStatus(presentResource.Status.Code.ToHealthStatusCode(), presentResource.Status.Message),
                    new SyncStatus(presentResource.SyncStatus.Code.ToSyncStatusCode(), presentResource.SyncStatus.Message),
                    applicationInstanceId,
                    resourceSourceId,
                    ResourceSourceType.KubernetesMonitor,
                    ParseAndNormalizeManifest(manifestNormalizer, presentResource.Manifest, presentResource.KubernetesNamespace),
                    presentResource.SyncStatus.JsonPatch), cancellationToken);
        }

        // Missing resources have a name, namespace and kind but no observed resource id or
        // manifest, so their update is built without them.
        foreach (var missingResource in missingMonitoredResources)
        {
            await appliedResourceRepository.UpsertImmediately(
                AppliedResourceUpdate.ForMissingResource(
                    missingResource.DesiredResourceId,
                    missingResource.Name,
                    missingResource.KubernetesNamespace,
                    new GroupVersionKind(missingResource.GroupVersionKind.Group, missingResource.GroupVersionKind.Version, missingResource.GroupVersionKind.Kind),
                    new HealthStatus(missingResource.ResourceStatus.Code.ToHealthStatusCode(), missingResource.ResourceStatus.Message),
                    new SyncStatus(missingResource.SyncStatus.Code.ToSyncStatusCode(), missingResource.SyncStatus.Message),
                    applicationInstanceId,
                    resourceSourceId,
                    ResourceSourceType.KubernetesMonitor), cancellationToken);
        }
        
        // Unknown resources carry only the desired id and their health and sync statuses, so no
        // name, namespace or kind is recorded for them.
        foreach (var unknownResource in unknownMonitoredResources)
        {
            await appliedResourceRepository.UpsertImmediately(
                AppliedResourceUpdate.ForUnknownResource(
                    unknownResource.DesiredResourceId,
                    new HealthStatus(unknownResource.ResourceStatus.Code.ToHealthStatusCode(), unknownResource.ResourceStatus.Message),
                    new SyncStatus(unknownResource.SyncStatus.Code.ToSyncStatusCode(), unknownResource.SyncStatus.Message),
                    applicationInstanceId,
                    resourceSourceId,
                    ResourceSourceType.KubernetesMonitor), cancellationToken);
        }

        // Children store both their immediate parent id and their root parent id, plus a health
        // status but no sync status. Their manifest is first wrapped as
        // ManifestWithSensitiveValues so it goes through the same normalization as the manifests
        // of present resources.
        foreach (var childMonitoredResource in childMonitoredResources)
        {
            await childResourceRepository.UpsertImmediately(
                new ChildResourceUpdate(
                    childMonitoredResource.ResourceId,
                    childMonitoredResource.RootParentResourceId,
                    childMonitoredResource.Name,
                    childMonitoredResource.KubernetesNamespace,
                    new GroupVersionKind(childMonitoredResource.GroupVersionKind.Group, childMonitoredResource.GroupVersionKind.Version, childMonitoredResource.GroupVersionKind.Kind),
                    new HealthStatus(childMonitoredResource.Status.Code.ToHealthStatusCode(), childMonitoredResource.Status.Message),
                    childMonitoredResource.ParentResourceId,
                    applicationInstanceId,
                    resourceSourceId,
                    ResourceSourceType.KubernetesMonitor,
                    ParseAndNormalizeManifest(manifestNormalizer, childMonitoredResource.Manifest.ToManifestWithSensitiveValues(), childMonitoredResource.KubernetesNamespace)), cancellationToken);
        }
    }

    /// <summary>
    /// Returns null when there is no manifest. Otherwise it returns the normalized YAML rather than
    /// the incoming text, so whatever the normalizer changed is what gets stored.
    /// </summary>
    static ManifestWithSensitiveValues? ParseAndNormalizeManifest(ManifestNormalizer manifestNormalizer, ManifestWithSensitiveValues? manifest, KubernetesNamespace? kubernetesNamespace)
    {
        if (manifest == null) return null;
        
        // The namespace value, or null when there is none, goes to the parser together with the
        // manifest.
        var (resourceDetails, yamlNode) = ManifestParser.ParseManifest(manifest, kubernetesNamespace?.Value);
        // The normalizer's return value is not used, so its changes must land on yamlNode itself
        // for the serialization below to include them.
        manifestNormalizer.Normalize(resourceDetails, yamlNode);

        // The node is serialized with the observability YAML serializer and wrapped back as
        // ManifestWithSensitiveValues.
        var newManifest = YamlSerializers.ObservabilityYamlSerializer().Serialize(yamlNode).ToManifestWithSensitiveValues();
        return newManifest;
    }
}
