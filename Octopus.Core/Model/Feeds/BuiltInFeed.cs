/*
 * A Feed subclass for the built-in package feed, whose kind is fixed.
 */
using Octopus.Server.MessageContracts.Features.Feeds;
using Octopus.Server.MessageContracts.Features.Spaces;

namespace Octopus.Core.Model.Feeds;

/// <summary>The package repository built into the server.</summary>
public class BuiltInFeed(SpaceId? spaceId, FeedId id, string name, string slug) : Feed(spaceId, id, name, slug)
{
    /// <summary>
    /// Overrides the stored kind, so ChangeFeedType cannot alter it.
    /// </summary>
    public override FeedType FeedType => FeedType.BuiltIn;
}
