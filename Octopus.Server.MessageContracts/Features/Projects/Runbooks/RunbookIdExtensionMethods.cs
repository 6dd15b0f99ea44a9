/*
 * Extension that wraps a nullable string as a RunbookId, passing null straight through as null.
 */
using System.Diagnostics.CodeAnalysis;

namespace Octopus.Server.MessageContracts.Features.Projects.Runbooks;

public static class RunbookIdExtensionMethods
{
    [return: NotNullIfNotNull(nameof(value))]
    public static RunbookId? ToRunbookId(this string? value) => value == null ? null : new RunbookId(value);
}
