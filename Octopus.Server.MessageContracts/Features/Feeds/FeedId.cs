using Octopus.TinyTypes;

namespace Octopus.Server.MessageContracts.Features.Feeds;

/// <summary>The id of a feed.</summary>
public class FeedId : CaseInsensitiveStringTinyType, IIdTinyType
{
    public FeedId(string value) : base(value)
    {
    }
}
