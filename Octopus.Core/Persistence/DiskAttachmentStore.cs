using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Octopus.Core.Configuration;
using Octopus.Shared.Util;

namespace Octopus.Core.Persistence;

/// <summary>Attachments kept as files in the server's artifacts folder (a key's folders under it).</summary>
public class DiskAttachmentStore(IOctopusPaths paths) : IAttachmentStore, Model.Artifacts.IEncryptedAttachmentStore
{
    public async Task Save(string key, Stream content, CancellationToken cancellationToken)
    {
        var path = PathOf(key);
        Directory.CreateDirectory(Path.GetDirectoryName(path)!);
        await using var file = File.Create(path);
        await content.CopyToAsync(file, cancellationToken);
    }

    public Stream Get(string key) => File.OpenRead(PathOf(key));

    public ReplaceStatus Put(string key, Stream content)
    {
        var status = Exists(key) ? ReplaceStatus.Updated : ReplaceStatus.Created;
        Save(key, content, CancellationToken.None).GetAwaiter().GetResult();
        return status;
    }

    /// <summary>The live-status manifests are kept here encrypted, under their own folder.</summary>
    public string RootDirectoryPath => paths.ArtifactsDirectory;

    public bool Exists(string key) => File.Exists(PathOf(key));

    public void Delete(string key) => File.Delete(PathOf(key));

    /// <summary>A key's folders are kept under the artifacts folder; none may lead out of it.</summary>
    string PathOf(string key)
    {
        var root = Path.GetFullPath(paths.ArtifactsDirectory);
        var path = Path.GetFullPath(Path.Combine(root, key));
        return path.StartsWith(root + Path.DirectorySeparatorChar) ? path : Path.Combine(root, Path.GetFileName(key));
    }
}
