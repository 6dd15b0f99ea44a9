/*
 * Wraps a string as a ChannelIdOrName; null gives null, and the string is kept whole, as it may
 * hold either an id or a name.
 */
using System.Diagnostics.CodeAnalysis;

namespace Octopus.Server.MessageContracts.Features.Projects.Channels;

public static class ChannelIdOrNameExtensionMethods
{
    [return: NotNullIfNotNull(nameof(value))]
    public static ChannelIdOrName? ToChannelIdOrName(this string? value) => value == null ? null : new ChannelIdOrName(value);
}
