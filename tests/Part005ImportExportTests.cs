using Octopus.Core.Configuration;
using Octopus.ImportExport.Import;
using Octopus.Server.MessageContracts.Features.Spaces;
using Octopus.Shared.Configuration;

namespace Octopus.Tests;

/// <summary>Project export and import (part 005).</summary>
public class Part005ImportExportTests
{
    [Fact]
    public void UploadedFilePathStaysInTheSpaceUploadFolder()
    {
        var paths = new UploadedFilePathProvider(new OctopusPaths(new HomeConfiguration(Path.GetTempPath())));
        var spaceId = new SpaceId("Spaces-1");

        Assert.Equal(Path.Combine(paths.UploadedProjectImportFileDirectory(spaceId), "a.zip"), paths.UploadedProjectImportFilePath(spaceId, "a.zip"));
        Assert.Throws<ArgumentException>(() => paths.UploadedProjectImportFilePath(spaceId, "../a.zip"));
        Assert.Throws<ArgumentException>(() => paths.UploadedProjectImportFilePath(spaceId, Path.GetFullPath("/tmp/a.zip")));
    }
}
