using Octopus.Core.Model.Feeds;
using Octopus.Server.MessageContracts.Features.Feeds;
using Octopus.Server.MessageContracts.Features.Spaces;

namespace Octopus.Core.BuiltInReleaseFeed;

/// <summary>The feed of the server's own releases.</summary>
public static class BuiltInReleaseRepository
{
    public const string FeedName = "Octopus Server Releases (built-in)";

    /// <summary>The feed document a space has for its releases.</summary>
    public static Feed FeedConfiguration(SpaceId spaceId, FeedId feedId) => new OctopusProjectFeed(spaceId, feedId, FeedName, "octopus-server-releases-built-in");
}
