using Octopus.TinyTypes;

namespace Octopus.Server.MessageContracts.Features.Projects.Channels;

/// <summary>A channel named by its id or by its name.</summary>
public class ChannelIdOrName : CaseInsensitiveStringTinyType
{
    public ChannelIdOrName(string value) : base(value)
    {
    }
}
