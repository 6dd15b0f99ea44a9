using Octopus.TinyTypes;

namespace Octopus.Server.MessageContracts.Features.Projects.Channels;

/// <summary>The id of a channel.</summary>
public class ChannelId : CaseInsensitiveStringTinyType, IIdTinyType
{
    public ChannelId(string value) : base(value)
    {
    }
}
