/*
 * Builds per-space upload paths, in the form ImportsDirectory, then the space id, then "project".
 */
using System;
using System.IO;
using Octopus.Core.Configuration;
using Octopus.Server.MessageContracts.Features.Spaces;

namespace Octopus.ImportExport.Import;

public class UploadedFilePathProvider
{
    readonly IOctopusPaths paths;

    public UploadedFilePathProvider(IOctopusPaths paths)
    {
        this.paths = paths;
    }

    /// <summary>
    /// Joins the name to the space's upload directory and compares full paths. The name is rejected
    /// with ArgumentException if the result is the directory's parent, lies above it (a relative
    /// path that starts with ".." plus a separator), or is rooted, as on another drive. For
    /// example, "../a.zip" is rejected, "a.zip" returns the joined path, and an empty name returns
    /// the directory itself.
    /// </summary>
    public string UploadedProjectImportFilePath(SpaceId spaceId, string filename)
    {
        var directory = UploadedProjectImportFileDirectory(spaceId);
        var filePath = Path.Combine(directory, filename);

        var relativePath = Path.GetRelativePath(Path.GetFullPath(directory), Path.GetFullPath(filePath));
        if (relativePath == ".." ||
            relativePath.StartsWith(".." + Path.DirectorySeparatorChar, StringComparison.Ordinal) ||
            Path.IsPathRooted(relativePath))
            throw new ArgumentException($"The import file name '{filename}' is not valid.", nameof(filename));

        return filePath;
    }

    public string UploadedProjectImportFileDirectory(SpaceId spaceId)
    {
        return Path.Combine(paths.ImportsDirectory, spaceId.Value, "project");
    }
}
