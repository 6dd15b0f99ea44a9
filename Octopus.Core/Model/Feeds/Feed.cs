using Octopus.Core.Persistence.Slugs;
using Octopus.Core.Model.Spaces;
using Octopus.Data.Model;
using Octopus.Server.MessageContracts.Features.Feeds;
using Octopus.Server.MessageContracts.Features.Spaces;

namespace Octopus.Core.Model.Feeds;

/// <summary>A package feed of a space; its FeedType names the concrete kind it is stored as.</summary>
public abstract class Feed : IId, INamed, IMayHaveSpace, IFeed, ICanChangeSpace, IHaveSlug
{
    public static readonly FeedId BuiltIn = new("feeds-builtin");
    public static readonly FeedId BuiltInReleases = new("feeds-builtin-releases");

    protected Feed(SpaceId? spaceId, FeedId id, string name, string slug)
    {
        SpaceId = spaceId;
        Id = id.Value;
        Name = name;
        Slug = slug;
    }

    public string Id { get; private set; }
    public SpaceId? SpaceId { get; private set; }
    public string Name { get; private set; }
    public string Slug { get; private set; }
    /// <summary>The kind of feed: each kind names itself, and a kind that does not keeps the one it was given.</summary>
    public virtual FeedType FeedType => feedType;
    public string? Username { get; private set; }
    public SensitiveString? Password { get; private set; }
    FeedType feedType;

    public void ChangeSpaceId(SpaceId? spaceId) => SpaceId = spaceId;
    public void ChangeUsername(string? username) => Username = username;
    public void ChangePassword(SensitiveString? password) => Password = password;
    public void ChangeFeedType(FeedType type) => feedType = type;
}
