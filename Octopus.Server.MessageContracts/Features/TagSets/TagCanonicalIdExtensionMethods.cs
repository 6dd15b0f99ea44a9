/*
 * Wraps a nullable string as a TagCanonicalId. When read later, "TagSets-1/Tags-2" splits into
 * "TagSets-1" and "Tags-2".
 */
using System.Diagnostics.CodeAnalysis;

namespace Octopus.Server.MessageContracts.Features.TagSets;

public static class TagCanonicalIdExtensionMethods
{
    [return: NotNullIfNotNull(nameof(value))]
    public static TagCanonicalId? ToTagCanonicalId(this string? value) => value == null ? null : new TagCanonicalId(value);
}
