/*
 * Converts a nullable string to a ReleaseId. Null maps to null, and other strings are wrapped
 * unchanged.
 */
using System.Diagnostics.CodeAnalysis;

namespace Octopus.Server.MessageContracts.Features.Projects.Releases;

public static class ReleaseIdExtensionMethods
{
    [return: NotNullIfNotNull(nameof(value))]
    public static ReleaseId? ToReleaseId(this string? value) => value == null ? null : new ReleaseId(value);
}
