namespace Octopus.Core.Model.Projects;

/// <summary>A work item (issue) linked to a release through a package's build information.</summary>
public class ReleaseWorkItem
{
    public string Id { get; set; } = string.Empty;
    public string? LinkUrl { get; init; }
    public string? Description { get; init; }
}
