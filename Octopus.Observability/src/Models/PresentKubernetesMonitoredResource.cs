/*
 * Models a Kubernetes resource that the monitor currently sees, adding its monitored-resource id
 * and the ids of its stored manifest and JSON patch to the known-resource base. The manifest and
 * the patch are kept as encrypted attachments whose keys are file paths built only from the
 * application instance id and the desired resource id. Each such pair therefore has one manifest
 * path and one patch path, and ManifestId or JsonPatchId travels beside the path in the key
 * objects. The static key builders let callers derive the same keys without an instance.
 */
using System.Collections.Generic;
using System.IO;
using Octopus.Core.Features.Kubernetes;
using Octopus.Core.Model;
using Octopus.Core.Model.Attachments;
using Octopus.Observability.MessageContracts.Features.Kubernetes;
using Octopus.Server.MessageContracts.Features;
using Octopus.Server.MessageContracts.Features.Kubernetes;
using Octopus.Server.MessageContracts.Features.Kubernetes.KubernetesTinyTypes;

namespace Octopus.Observability.Models;

public class PresentKubernetesMonitoredResource : KnownKubernetesMonitoredResource, IHaveEncryptedAttachments, IHaveAttachments, IHaveKubernetesManifest, IHaveKubernetesJsonPatch
{
    /// <summary>
    /// Shorter constructor that hands only identity, source, timestamp and name to the base. Unlike
    /// the public constructor, it passes no namespace, group-version-kind or statuses.
    /// </summary>
    private PresentKubernetesMonitoredResource(DesiredResourceId desiredResourceId,
        ApplicationInstanceId applicationInstanceId,
        ResourceSourceId resourceSourceId,
        ResourceSourceType resourceSourceType,
        NodaTime.Instant lastUpdated,
        KubernetesResourceName name,
        KubernetesMonitoredResourceId id,
        ManifestId manifestId,
        JsonPatchId jsonPatchId)
        : base(desiredResourceId, applicationInstanceId, resourceSourceId, resourceSourceType, lastUpdated, name)
    {
        Id = id;
        ManifestId = manifestId;
        JsonPatchId = jsonPatchId;
    }

    public PresentKubernetesMonitoredResource(DesiredResourceId desiredResourceId,
        KubernetesMonitoredResourceId id,
        KubernetesResourceName name,
        KubernetesNamespace kubernetesNamespace,
        GroupVersionKind groupVersionKind,
        HealthStatus healthStatus,
        SyncStatus syncStatus,
        ApplicationInstanceId applicationInstanceId,
        ResourceSourceId resourceSourceId,
        ResourceSourceType resourceSourceType,
        NodaTime.Instant lastUpdated,
        ManifestId manifestId,
        JsonPatchId jsonPatchId
    ) : base(desiredResourceId, name, kubernetesNamespace, groupVersionKind, healthStatus, syncStatus, applicationInstanceId, resourceSourceId, resourceSourceType, lastUpdated)
    {
        Id = id;
        ManifestId = manifestId;
        JsonPatchId = jsonPatchId;
    }

    public KubernetesMonitoredResourceId Id { get; private set; }

    public ManifestId ManifestId { get; private set; }
    public JsonPatchId JsonPatchId { get; private set; }

    /// <summary>
    /// Builds a fresh two-item sequence on every read, manifest first and patch second. Both items
    /// are keyed only by the application instance and the desired resource.
    /// </summary>
    public IEnumerable<AttachmentReference> AttachmentReferences => [GetManifestAttachmentReference(), GetJsonPatchAttachmentReference()];

    /// <summary>
    /// Shared root for both paths; the patch path adds a Patches segment beneath it.
    /// </summary>
    public static string EncryptedAttachmentDirectoryName => $"{AttachmentStoreManifestRepository.LiveObjectStatusRootEncryptedAttachmentDirectoryName}/MonitoredResources";

    AttachmentReference GetManifestAttachmentReference() => new()
    {
        Key = ManifestFilePath(ApplicationInstanceId, DesiredResourceId)
    };

    /// <summary>
    /// Example: application instance A1 and desired resource D1 give
    /// {root}/MonitoredResources/A1/D1. Path.Combine joins the last segments with the platform's
    /// separator, while the root part keeps its forward slash.
    /// </summary>
    static string ManifestFilePath(ApplicationInstanceId applicationInstanceId, DesiredResourceId desiredResourceId)
        => Path.Combine(EncryptedAttachmentDirectoryName, applicationInstanceId.Value.ToString(), desiredResourceId.Value.ToString());

    /// <summary>
    /// Uses this instance's ids, so the result matches the static overload called with the same
    /// values.
    /// </summary>
    public ManifestAttachmentKey GetManifestAttachmentKey()
        => GetManifestAttachmentKey(ApplicationInstanceId, DesiredResourceId, ManifestId);

    public static ManifestAttachmentKey GetManifestAttachmentKey(ApplicationInstanceId applicationInstanceId, DesiredResourceId desiredResourceId, ManifestId manifestId)
        => new(ManifestFilePath(applicationInstanceId, desiredResourceId), manifestId);

    AttachmentReference GetJsonPatchAttachmentReference() => new()
    {
        Key = JsonPatchFilePath(ApplicationInstanceId, DesiredResourceId)
    };

    /// <summary>
    /// For A1 and D1 this gives {root}/MonitoredResources/Patches/A1/D1, in a Patches folder beside
    /// the per-instance manifest folders.
    /// </summary>
    static string JsonPatchFilePath(ApplicationInstanceId applicationInstanceId, DesiredResourceId desiredResourceId)
        => Path.Combine(EncryptedAttachmentDirectoryName, "Patches", applicationInstanceId.Value.ToString(), desiredResourceId.Value.ToString());

    public JsonPatchAttachmentKey GetJsonPatchAttachmentKey()
        => GetJsonPatchAttachmentKey(ApplicationInstanceId, DesiredResourceId, JsonPatchId);

    public static JsonPatchAttachmentKey GetJsonPatchAttachmentKey(ApplicationInstanceId applicationInstanceId, DesiredResourceId desiredResourceId, JsonPatchId jsonPatchId)
        => new(JsonPatchFilePath(applicationInstanceId, desiredResourceId), jsonPatchId);
}
