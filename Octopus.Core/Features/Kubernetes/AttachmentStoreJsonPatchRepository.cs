/*
 * Stores each JSON patch as UTF-8 text encrypted with the master key in the attachment store, at
 * the path the key's Key holds, through the shared encrypted-text helper. The key's database row
 * id plays no part here.
 */
using System.Threading;
using System.Threading.Tasks;
using Octopus.Core.Persistence;
using Octopus.Core.Security.MasterKey;
using Octopus.Server.MessageContracts.Features.Kubernetes.KubernetesTinyTypes;

namespace Octopus.Core.Features.Kubernetes;

/// <summary>JSON patches kept in the attachment store under their key's path, encrypted with the master key.</summary>
public class AttachmentStoreJsonPatchRepository(IAttachmentStore attachmentStore, IMasterKeyEncryption masterKeyEncryption) : IAttachmentStoreJsonPatchRepository
{
    public bool Exists(JsonPatchAttachmentKey key) => attachmentStore.Exists(key.Key);

    /// <summary>
    /// Returns null when nothing is stored at the path; otherwise the decrypted text is wrapped as
    /// a patch.
    /// </summary>
    public async Task<JsonPatchWithSensitiveValues?> TryGetJsonPatch(JsonPatchAttachmentKey key, CancellationToken cancellationToken)
        => await EncryptedAttachmentText.TryRead(attachmentStore, masterKeyEncryption, key.Key, cancellationToken) is { } text ? new JsonPatchWithSensitiveValues(text) : null;

    public Task TryWriteJsonPatch(JsonPatchAttachmentKey key, JsonPatchWithSensitiveValues jsonPatch, CancellationToken cancellationToken)
        => EncryptedAttachmentText.Write(attachmentStore, masterKeyEncryption, key.Key, jsonPatch.Value, cancellationToken);

    /// <summary>
    /// The existence check means a missing patch is skipped; the work is synchronous, so a
    /// completed task is returned.
    /// </summary>
    public Task TryDeleteJsonPatch(JsonPatchAttachmentKey key, CancellationToken cancellationToken)
    {
        if (attachmentStore.Exists(key.Key))
            attachmentStore.Delete(key.Key);
        return Task.CompletedTask;
    }
}
