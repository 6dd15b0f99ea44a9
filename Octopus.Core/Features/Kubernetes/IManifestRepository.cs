/*
 * Declares by-key existence, read, write and delete of live-status manifests; in the
 * attachment-store implementation a read gives null when nothing is stored and deleting a missing
 * key does nothing.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Octopus.Server.MessageContracts.Features.Kubernetes.KubernetesTinyTypes;

namespace Octopus.Core.Features.Kubernetes;

/// <summary>Keeps the manifests of live-status resources.</summary>
public interface IManifestRepository
{
    bool Exists(ManifestAttachmentKey key);
    Task<ManifestWithSensitiveValues?> TryGetManifest(ManifestAttachmentKey key, CancellationToken cancellationToken);
    Task TryWriteManifest(ManifestAttachmentKey key, ManifestWithSensitiveValues manifest, CancellationToken cancellationToken);
    Task TryDeleteManifest(ManifestAttachmentKey key, CancellationToken cancellationToken);
    /// <summary>
    /// Removes each key in the collection.
    /// </summary>
    Task TryDeleteManyManifests(ICollection<ManifestAttachmentKey> keys, CancellationToken cancellationToken);
}
