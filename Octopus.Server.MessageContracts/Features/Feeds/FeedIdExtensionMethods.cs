/*
 * Wraps a string as a FeedId; null stays null, and the attribute lets callers with a non-null
 * string skip a null check.
 */
using System.Diagnostics.CodeAnalysis;

namespace Octopus.Server.MessageContracts.Features.Feeds;

public static class FeedIdExtensionMethods
{
    [return: NotNullIfNotNull(nameof(value))]
    public static FeedId? ToFeedId(this string? value) => value == null ? null : new FeedId(value);
}
