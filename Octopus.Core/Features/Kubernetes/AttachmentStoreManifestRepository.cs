/*
 * Stores manifests as UTF-8 text encrypted with the master key in the attachment store, at the
 * path the key's Key holds, read and written through the shared encrypted-text helper. Only that
 * path is used; a key's database row id is ignored.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Octopus.Core.Persistence;
using Octopus.Core.Security.MasterKey;
using Octopus.Server.MessageContracts.Features.Kubernetes.KubernetesTinyTypes;

namespace Octopus.Core.Features.Kubernetes;

/// <summary>Manifests kept in the attachment store under their key's path, encrypted with the master key.</summary>
public class AttachmentStoreManifestRepository(IAttachmentStore attachmentStore, IMasterKeyEncryption masterKeyEncryption) : IAttachmentStoreManifestRepository
{
    public const string LiveObjectStatusRootEncryptedAttachmentDirectoryName = "KubernetesLiveObjectStatus";

    public bool Exists(ManifestAttachmentKey key) => attachmentStore.Exists(key.Key);

    /// <summary>
    /// Null when no attachment exists at the path; otherwise the decrypted text becomes the
    /// manifest.
    /// </summary>
    public async Task<ManifestWithSensitiveValues?> TryGetManifest(ManifestAttachmentKey key, CancellationToken cancellationToken)
        => await EncryptedAttachmentText.TryRead(attachmentStore, masterKeyEncryption, key.Key, cancellationToken) is { } text ? new ManifestWithSensitiveValues(text) : null;

    public Task TryWriteManifest(ManifestAttachmentKey key, ManifestWithSensitiveValues manifest, CancellationToken cancellationToken)
        => EncryptedAttachmentText.Write(attachmentStore, masterKeyEncryption, key.Key, manifest.Value, cancellationToken);

    /// <summary>
    /// Checking existence first means deleting a missing manifest does nothing; the delete runs
    /// synchronously, so a completed task is returned.
    /// </summary>
    public Task TryDeleteManifest(ManifestAttachmentKey key, CancellationToken cancellationToken)
    {
        if (attachmentStore.Exists(key.Key))
            attachmentStore.Delete(key.Key);
        return Task.CompletedTask;
    }

    /// <summary>
    /// Deletes the keys one at a time, in the collection's order, each through the single delete;
    /// an empty collection deletes nothing.
    /// </summary>
    public async Task TryDeleteManyManifests(ICollection<ManifestAttachmentKey> keys, CancellationToken cancellationToken)
    {
        foreach (var key in keys)
            await TryDeleteManifest(key, cancellationToken);
    }
}
