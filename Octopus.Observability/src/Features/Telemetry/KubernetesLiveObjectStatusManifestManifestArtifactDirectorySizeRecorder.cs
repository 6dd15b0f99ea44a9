/*
 * Measures the disk space used by the live object status folder under the encrypted attachment
 * store's root directory. The result is cached in memory under a fixed key for one hour, so
 * repeated reads within that hour don't rescan the directory.
 */
using System.IO;
using System;
using Octopus.Core.Extensions;
using Microsoft.Extensions.Caching.Memory;
using Octopus.Core.Model.Artifacts;
using Octopus.Core.Features.Kubernetes;

namespace Octopus.Observability.Features.Telemetry;

public class KubernetesLiveObjectStatusManifestManifestArtifactDirectorySizeRecorder : IKubernetesLiveObjectStatusManifestArtifactDirectorySizeRecorder
{
    private readonly IEncryptedAttachmentStore encryptedAttachmentStore;
    private readonly IMemoryCache cache;

    private const string CacheKey = "KubernetesLiveObjectStatusManifestArtifactsDirectorySizeInBytes";
    private static readonly TimeSpan CacheExpiry = TimeSpan.FromHours(1);

    public KubernetesLiveObjectStatusManifestManifestArtifactDirectorySizeRecorder(
        IEncryptedAttachmentStore encryptedAttachmentStore,
        IMemoryCache cache)
    {
        this.encryptedAttachmentStore = encryptedAttachmentStore;
        this.cache = cache;
    }

    /// <summary>
    /// The factory runs only on a cache miss. Until expiry, every caller gets the same value, even
    /// if files were added or removed in the meantime.
    /// </summary>
    public ulong GetDirectorySizeInBytes() => cache.GetOrCreate(CacheKey, entry =>
    {
        var size = GetSizeInBytesInternal();
        // The expiry is absolute, so the entry is dropped an hour after it was created no matter
        // how often it is read.
        entry.AbsoluteExpirationRelativeToNow = CacheExpiry;

        return size;
    });

    /// <summary>
    /// Uncached path that scans the directory on every call, bypassing the hour-long cache.
    /// </summary>
    public ulong GetSizeInBytesInternal() => new DirectoryInfo(Path.Combine(encryptedAttachmentStore.RootDirectoryPath, AttachmentStoreManifestRepository.LiveObjectStatusRootEncryptedAttachmentDirectoryName)).GetSpaceUsed();
}
