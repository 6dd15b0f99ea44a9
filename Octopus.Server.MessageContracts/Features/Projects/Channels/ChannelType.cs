namespace Octopus.Server.MessageContracts.Features.Projects.Channels;

/// <summary>A project's default channel, or one of its own lifecycle.</summary>
public enum ChannelType
{
    Lifecycle,
    Default
}
