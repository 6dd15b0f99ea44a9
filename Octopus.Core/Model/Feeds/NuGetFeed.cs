/*
 * A feed reached at an address.
 */
using Octopus.Server.MessageContracts.Features.Feeds;
using Octopus.Server.MessageContracts.Features.Spaces;

namespace Octopus.Core.Model.Feeds;

/// <summary>A NuGet repository at an address.</summary>
public class NuGetFeed(SpaceId? spaceId, FeedId id, string name, string slug, string? feedUri) : Feed(spaceId, id, name, slug), IFeedWithUri
{
    /// <summary>
    /// This override ignores the base's stored kind, so ChangeFeedType never changes what a
    /// NuGetFeed reports.
    /// </summary>
    public override FeedType FeedType => FeedType.Nuget;
    public string? FeedUri { get; private set; } = feedUri;
}
