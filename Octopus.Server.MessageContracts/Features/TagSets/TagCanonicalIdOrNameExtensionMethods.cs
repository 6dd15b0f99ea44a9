/*
 * Wraps a nullable string as a TagCanonicalIdOrName without checking for a '/'. TagSetIdOrName
 * splits on the '/' only when it is read.
 */
using System.Diagnostics.CodeAnalysis;

namespace Octopus.Server.MessageContracts.Features.TagSets;

public static class TagCanonicalIdOrNameExtensionMethods
{
    [return: NotNullIfNotNull(nameof(value))]
    public static TagCanonicalIdOrName? ToTagCanonicalIdOrName(this string? value) => value == null ? null : new TagCanonicalIdOrName(value);
}
