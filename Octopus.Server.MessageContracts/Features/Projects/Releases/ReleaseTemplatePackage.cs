namespace Octopus.Server.MessageContracts.Features.Projects.Releases;

/// <summary>A package that a step of the process refers to, and whether its version can be looked up in its feed.</summary>
public class ReleaseTemplatePackage
{
    public required string ActionName { get; init; }
    public string? PackageReferenceName { get; init; }
    public required string PackageId { get; init; }
    public required string FeedId { get; init; }
    public bool IsResolvable { get; init; }
}
