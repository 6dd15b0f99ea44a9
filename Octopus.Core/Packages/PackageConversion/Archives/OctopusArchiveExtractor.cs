using System.IO;
using System.IO.Compression;
using System.Threading;
using System.Threading.Tasks;

namespace Octopus.Core.Packages.PackageConversion.Archives;

/// <summary>Extracts a zip archive; entries that would land outside the directory are refused.</summary>
public class OctopusArchiveExtractor : IOctopusArchiveExtractor
{
    public Task ExtractZipToDirectory(string directory, Stream zip, CancellationToken cancellationToken)
        => ZipFile.ExtractToDirectoryAsync(zip, directory, overwriteFiles: true, cancellationToken);
}
