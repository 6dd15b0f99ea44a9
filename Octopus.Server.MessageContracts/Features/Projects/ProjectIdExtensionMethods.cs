/*
 * Wraps a string as a ProjectId; null gives null, and the attribute marks non-null input as giving
 * non-null output.
 */
using System.Diagnostics.CodeAnalysis;

namespace Octopus.Server.MessageContracts.Features.Projects;

public static class ProjectIdExtensionMethods
{
    [return: NotNullIfNotNull(nameof(value))]
    public static ProjectId? ToProjectId(this string? value) => value == null ? null : new ProjectId(value);
}
