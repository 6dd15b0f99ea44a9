/*
 * Wraps a nullable string as a TagCanonicalName. When read later, "Region/West" yields TagSetName
 * "Region" and TagName "West".
 */
using System.Diagnostics.CodeAnalysis;

namespace Octopus.Server.MessageContracts.Features.TagSets;

public static class TagCanonicalNameExtensionMethods
{
    [return: NotNullIfNotNull(nameof(value))]
    public static TagCanonicalName? ToTagCanonicalName(this string? value) => value == null ? null : new TagCanonicalName(value);
}
