/*
 * Wraps a nullable string as a RunbookProcessId. A null input returns null, which the attribute
 * declares to nullability analysis.
 */
using System.Diagnostics.CodeAnalysis;

namespace Octopus.Server.MessageContracts.Features.Projects.Runbooks.RunbookProcesses;

public static class RunbookProcessIdExtensionMethods
{
    [return: NotNullIfNotNull(nameof(value))]
    public static RunbookProcessId? ToRunbookProcessId(this string? value) => value == null ? null : new RunbookProcessId(value);
}
