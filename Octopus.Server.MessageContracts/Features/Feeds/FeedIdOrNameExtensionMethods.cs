/*
 * Wraps a string as a FeedIdOrName; null maps to null, and any other string is wrapped unchanged.
 */
using System.Diagnostics.CodeAnalysis;

namespace Octopus.Server.MessageContracts.Features.Feeds;

public static class FeedIdOrNameExtensionMethods
{
    [return: NotNullIfNotNull(nameof(value))]
    public static FeedIdOrName? ToFeedIdOrName(this string? value) => value == null ? null : new FeedIdOrName(value);
}
