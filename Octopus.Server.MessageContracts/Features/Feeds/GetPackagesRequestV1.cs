using Octopus.Server.MessageContracts.Features.Spaces;

namespace Octopus.Server.MessageContracts.Features.Feeds;

/// <summary>The versions of a package (of the id given) that the feed holds, latest first.</summary>
public record GetPackagesRequestV1(SpaceId SpaceId, FeedId FeedId) : IRequest<GetPackagesRequestV1, GetPackagesResponseV1>
{
    public string? PackageId { get; init; }
}
