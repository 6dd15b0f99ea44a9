/*
 * Converts a nullable string to a RunbookRunId. Null comes back as null, and other strings are
 * wrapped as given.
 */
using System.Diagnostics.CodeAnalysis;

namespace Octopus.Server.MessageContracts.Features.Projects.Runbooks.RunbookRuns;

public static class RunbookRunIdExtensionMethods
{
    [return: NotNullIfNotNull(nameof(value))]
    public static RunbookRunId? ToRunbookRunId(this string? value) => value == null ? null : new RunbookRunId(value);
}
