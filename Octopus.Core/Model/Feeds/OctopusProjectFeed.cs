using Octopus.Server.MessageContracts.Features.Feeds;
using Octopus.Server.MessageContracts.Features.Spaces;

namespace Octopus.Core.Model.Feeds;

/// <summary>The feed of the server's own releases, which deploy-a-release steps take packages from.</summary>
public class OctopusProjectFeed(SpaceId? spaceId, FeedId id, string name, string slug) : Feed(spaceId, id, name, slug)
{
    public override FeedType FeedType => FeedType.OctopusProject;
}
