/*
 * Extracts a zip stream into a directory, asynchronously and with cancellation.
 */
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace Octopus.Core.Packages.PackageConversion.Archives;

public interface IOctopusArchiveExtractor
{
    Task ExtractZipToDirectory(string directory, Stream zip, CancellationToken cancellationToken);
}
