using Octopus.TinyTypes;

namespace Octopus.Server.MessageContracts.Features.Feeds;

/// <summary>A feed named by its id or by its name.</summary>
public class FeedIdOrName : CaseInsensitiveStringTinyType, IIdOrNameTinyType
{
    public FeedIdOrName(string value) : base(value)
    {
    }
}
