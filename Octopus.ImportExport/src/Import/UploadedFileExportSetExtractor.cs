using System;
using System.IO;
using Octopus.Core.Packages.PackageConversion.Archives;
using Octopus.Server.Extensibility.HostServices.Diagnostics;
using Octopus.Server.MessageContracts.Features.Spaces;
using Octopus.Shared.Util;

namespace Octopus.ImportExport.Import;

/// <summary>
/// Reads an export archive from a file that was uploaded into a space's import folder. Every path
/// is checked to be an existing file directly inside that space's folder before it is opened or
/// deleted. Cleanup then removes the uploaded file once the import is done.
/// </summary>
internal class UploadedFileExportSetExtractor : ExportSetExtractorBase, IExportSetExtractor
{
    private readonly string fileId;
    private readonly UploadedFilePathProvider paths;
    private readonly SpaceId spaceId;
    private readonly IOctopusFileSystem fileSystem;

    public UploadedFileExportSetExtractor(string fileId,
        UploadedFilePathProvider paths,
        SpaceId spaceId,
        IOctopusFileSystem fileSystem,
        IOctopusArchiveExtractor archiveExtractor)
        : base(fileSystem, archiveExtractor)
    {
        this.fileId = fileId;
        this.paths = paths;
        this.spaceId = spaceId;
        this.fileSystem = fileSystem;
    }

    public override Stream GetArchive()
    {
        var archiveFilePath = GetArchiveFilePath();
        // FileShare.Read lets other readers open the file while it is being extracted.
        return fileSystem.OpenFile(archiveFilePath, FileMode.Open, FileAccess.Read, FileShare.Read);
    }

    /// <summary>
    /// A failure, including the ArgumentException thrown when the file is already gone, is logged
    /// as a warning and does not fail the import.
    /// </summary>
    public void Cleanup(ITaskLog taskLog)
    {
        try
        {
            var archiveFilePath = GetArchiveFilePath();
            fileSystem.DeleteFile(archiveFilePath, DeletionOptions.TryThreeTimesIgnoreFailure);
        }
        catch (Exception ex)
        {
            taskLog.Warn(ex, $"Couldn't remove uploaded import file {fileId}.");
        }
    }

    private string GetArchiveFilePath()
    {
        var path = Path.Combine(paths.UploadedProjectImportFilePath(spaceId, fileId));
        AssertPathIsValid(path);

        return path;
    }

    /// <summary>
    /// The file must exist and its parent folder's full name must equal the space's upload folder
    /// as a plain string. For example, an ID that resolves into a subfolder, or outside the upload
    /// folder, is rejected with "Invalid file ID".
    /// </summary>
    private void AssertPathIsValid(string candidateFilePath)
    {
        var candidateFileInfo = new FileInfo(candidateFilePath);
        var expectedFolderPath = paths.UploadedProjectImportFileDirectory(spaceId);
        if (!candidateFileInfo.Exists || candidateFileInfo!.Directory == null || candidateFileInfo.Directory!.FullName != expectedFolderPath)
        {
            throw new ArgumentException("Invalid file ID");
        }
    }

    public delegate UploadedFileExportSetExtractor Factory(string fileId, SpaceId spaceId);
}
