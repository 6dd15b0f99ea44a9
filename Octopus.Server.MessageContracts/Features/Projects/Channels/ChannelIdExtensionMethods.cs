using System.Diagnostics.CodeAnalysis;

namespace Octopus.Server.MessageContracts.Features.Projects.Channels;

public static class ChannelIdExtensionMethods
{
    [return: NotNullIfNotNull(nameof(value))]
    public static ChannelId? ToChannelId(this string? value) => value == null ? null : new ChannelId(value);

    /// <summary>A channel document's id, kept as a ChannelId already.</summary>
    public static ChannelId ToChannelId(this ChannelId value) => value;
}
