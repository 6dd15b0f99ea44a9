using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Octopus.Core.Configuration;

namespace Octopus.Core.Persistence;

/// <summary>Attachments kept as files in the server's artifacts folder.</summary>
public class DiskAttachmentStore(IOctopusPaths paths) : IAttachmentStore
{
    public async Task Save(string key, Stream content, CancellationToken cancellationToken)
    {
        Directory.CreateDirectory(paths.ArtifactsDirectory);
        await using var file = File.Create(PathOf(key));
        await content.CopyToAsync(file, cancellationToken);
    }

    public Stream Get(string key) => File.OpenRead(PathOf(key));

    string PathOf(string key) => Path.Combine(paths.ArtifactsDirectory, Path.GetFileName(key));
}
