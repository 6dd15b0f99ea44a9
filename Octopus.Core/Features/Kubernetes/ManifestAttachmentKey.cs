using Octopus.Server.MessageContracts.Features.Kubernetes;

namespace Octopus.Core.Features.Kubernetes;

/// <summary>
/// Where a manifest is kept: its path in the attachment store and, for manifests kept in the
/// database, its row id.
/// </summary>
public record ManifestAttachmentKey(string Key, ManifestId? ManifestId)
{
    public static ManifestAttachmentKey ForAttachmentStoreOnly(string key) => new(key, null);
}
