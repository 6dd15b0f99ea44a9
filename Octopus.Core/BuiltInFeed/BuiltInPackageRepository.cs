using Octopus.Core.Model.Feeds;
using Octopus.Server.MessageContracts.Features.Feeds;
using Octopus.Server.MessageContracts.Features.Spaces;

namespace Octopus.Core.BuiltInFeed;

/// <summary>The package repository built into the server.</summary>
public static class BuiltInPackageRepository
{
    public const string FeedName = "Octopus Server (built-in)";

    /// <summary>The feed document a space has for the built-in repository.</summary>
    public static Feed FeedConfiguration(SpaceId spaceId, FeedId feedId) => new Model.Feeds.BuiltInFeed(spaceId, feedId, FeedName, "octopus-server-built-in");
}
