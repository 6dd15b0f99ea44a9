/*
 * Wraps a nullable string as a RunbookSnapshotId. Null returns null, and the attribute lets
 * callers skip a null check when the input is non-null.
 */
using System.Diagnostics.CodeAnalysis;

namespace Octopus.Server.MessageContracts.Features.Projects.Runbooks.RunbookSnapshots;

public static class RunbookSnapshotIdExtensionMethods
{
    [return: NotNullIfNotNull(nameof(value))]
    public static RunbookSnapshotId? ToRunbookSnapshotId(this string? value) => value == null ? null : new RunbookSnapshotId(value);
}
