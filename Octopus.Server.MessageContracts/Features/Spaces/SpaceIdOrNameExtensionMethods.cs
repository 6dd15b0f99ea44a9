/*
 * Wraps a nullable string, whether an id or a name, as a SpaceIdOrName; null stays null.
 */
using System.Diagnostics.CodeAnalysis;

namespace Octopus.Server.MessageContracts.Features.Spaces;

public static class SpaceIdOrNameExtensionMethods
{
    [return: NotNullIfNotNull(nameof(value))]
    public static SpaceIdOrName? ToSpaceIdOrName(this string? value) => value == null ? null : new SpaceIdOrName(value);
}
