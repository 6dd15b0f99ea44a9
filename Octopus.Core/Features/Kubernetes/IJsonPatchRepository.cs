/*
 * Declares by-key existence, read, write and delete of patches; the attachment-store
 * implementation returns null for a missing patch and skips a missing one on delete.
 */
using System.Threading;
using System.Threading.Tasks;
using Octopus.Server.MessageContracts.Features.Kubernetes.KubernetesTinyTypes;

namespace Octopus.Core.Features.Kubernetes;

/// <summary>Keeps the JSON patches (drift from the desired manifest) of live-status resources.</summary>
public interface IJsonPatchRepository
{
    /// <summary>
    /// Checks only that a patch is stored, without reading it.
    /// </summary>
    bool Exists(JsonPatchAttachmentKey key);
    Task<JsonPatchWithSensitiveValues?> TryGetJsonPatch(JsonPatchAttachmentKey key, CancellationToken cancellationToken);
    Task TryWriteJsonPatch(JsonPatchAttachmentKey key, JsonPatchWithSensitiveValues jsonPatch, CancellationToken cancellationToken);
    Task TryDeleteJsonPatch(JsonPatchAttachmentKey key, CancellationToken cancellationToken);
}
