/*
 * Wraps a nullable string as an ExternalInterruptionId. Null returns null, which the attribute
 * states for nullability analysis.
 */
using System.Diagnostics.CodeAnalysis;

namespace Octopus.Server.MessageContracts.Features.ServerTasks;

public static class ExternalInterruptionIdExtensionMethods
{
    [return: NotNullIfNotNull(nameof(value))]
    public static ExternalInterruptionId? ToExternalInterruptionId(this string? value) => value == null ? null : new ExternalInterruptionId(value);
}
