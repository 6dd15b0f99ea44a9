/*
 * Reads the format version of an export archive from its "version" zip entry, falling back to
 * 1.0.0 when that entry is absent.
 */
using Octopus.Core.Resources;
using Octopus.Server.MessageContracts.Features.Spaces;
using Octopus.Versioning.Semver;
using Octopus.ImportExport.Import;

namespace Octopus.ImportExport;

public class ExportPackageVersionReader
{
    readonly IExportExtractorFactory exportExtractorFactory;
    private readonly ZipEntryReader zipEntryReader;

    public ExportPackageVersionReader(IExportExtractorFactory exportExtractorFactory, ZipEntryReader zipEntryReader)
    {
        this.exportExtractorFactory = exportExtractorFactory;
        this.zipEntryReader = zipEntryReader;
    }

    string GetVersionFilePath(string stagingPath)
    {
        return Path.Combine(stagingPath, "version");
    }

    public SemanticVersion LoadVersionFromZip(ProjectImportSource projectImportSource, SpaceId spaceId)
    {
        // The archive stream is disposed when the method returns.
        using var stream = exportExtractorFactory.GetExtractor(projectImportSource, spaceId).GetArchive();
        var version = zipEntryReader.ReadZipEntry(stream, "version");
        // A missing entry yields 1.0.0; any text found, such as "2.0.0", is handed to the
        // SemanticVersion constructor.
        return version != null ? new SemanticVersion(version) : new SemanticVersion(1, 0, 0);
    }
}
