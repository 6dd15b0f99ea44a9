namespace Octopus.Core.Resources;

/// <summary>The archive an export task saved as its artifact.</summary>
public class ProjectImportFromSpaceSource : ProjectImportSource
{
    public string TaskId { get; set; } = null!;
    public string SpaceId { get; set; } = null!;
}
