namespace Octopus.Core.Resources;

/// <summary>An archive uploaded to the space's import folder.</summary>
public class ProjectImportFromUploadSource : ProjectImportSource
{
    public string UploadedFileId { get; set; } = null!;
}
