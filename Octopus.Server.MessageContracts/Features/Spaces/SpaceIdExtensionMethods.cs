/*
 * Wraps a nullable string as a SpaceId, keeping null as null.
 */
using System.Diagnostics.CodeAnalysis;

namespace Octopus.Server.MessageContracts.Features.Spaces;

public static class SpaceIdExtensionMethods
{
    [return: NotNullIfNotNull(nameof(value))]
    public static SpaceId? ToSpaceId(this string? value) => value == null ? null : new SpaceId(value);
}
