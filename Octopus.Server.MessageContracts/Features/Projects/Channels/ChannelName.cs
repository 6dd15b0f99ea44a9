using Octopus.TinyTypes;

namespace Octopus.Server.MessageContracts.Features.Projects.Channels;

/// <summary>The name of a channel of a project.</summary>
public class ChannelName : CaseInsensitiveStringTinyType
{
    public ChannelName(string value) : base(value)
    {
    }
}
