/*
 * Wraps a string as a ChannelId; null gives null, and the attribute tells nullable analysis that
 * non-null input gives a non-null id.
 */
using System.Diagnostics.CodeAnalysis;

namespace Octopus.Server.MessageContracts.Features.Projects.Channels;

public static class ChannelIdExtensionMethods
{
    [return: NotNullIfNotNull(nameof(value))]
    public static ChannelId? ToChannelId(this string? value) => value == null ? null : new ChannelId(value);
}
