/*
 * Converts a string to a CorrelationId and passes null through; the attribute states this for
 * nullable analysis.
 */
using System.Diagnostics.CodeAnalysis;

namespace Octopus.Server.MessageContracts.Diagnostics;

public static class CorrelationIdExtensionMethods
{
    [return: NotNullIfNotNull(nameof(value))]
    public static CorrelationId? ToCorrelationId(this string? value) => value == null ? null : new CorrelationId(value);
}
