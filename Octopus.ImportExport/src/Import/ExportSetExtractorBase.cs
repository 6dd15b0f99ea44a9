/*
 * Unpacks an export archive into a new temporary directory and returns that path. Each subclass
 * supplies the archive stream through GetArchive.
 */
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Octopus.Core.Packages.PackageConversion.Archives;
using Octopus.Server.Extensibility.HostServices.Diagnostics;
using Octopus.Shared.Util;

namespace Octopus.ImportExport.Import;

abstract class ExportSetExtractorBase
{
    readonly IOctopusFileSystem fileSystem;
    readonly IOctopusArchiveExtractor archiveExtractor;

    protected ExportSetExtractorBase(IOctopusFileSystem fileSystem, IOctopusArchiveExtractor archiveExtractor)
    {
        this.fileSystem = fileSystem;
        this.archiveExtractor = archiveExtractor;
    }

    /// <summary>
    /// Nothing here deletes the temporary directory, so the returned path and its contents belong
    /// to the caller. The archive stream is disposed as soon as extraction ends.
    /// </summary>
    public async Task<string> Stage(ITaskLog taskLog, CancellationToken cancellationToken)
    {
        taskLog.Info("Extracting exported files");
        var stagingPath = fileSystem.CreateTemporaryDirectory();

        using (var archive = GetArchive())
        {
            await archiveExtractor.ExtractZipToDirectory(stagingPath, archive, cancellationToken);
        }

        taskLog.Info("Extraction complete");

        return stagingPath;
    }

    public abstract Stream GetArchive();
}
