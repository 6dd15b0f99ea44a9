namespace Octopus.Server.MessageContracts.Features.Feeds;

/// <summary>A version of a package that a feed holds.</summary>
public class PackageResource
{
    public required string PackageId { get; init; }
    public required string Version { get; init; }
}
