/*
 * Wraps a string as a ProjectName; null gives null, and a non-null name is wrapped unchanged with
 * no checks.
 */
using System.Diagnostics.CodeAnalysis;

namespace Octopus.Server.MessageContracts.Features.Projects;

public static class ProjectNameExtensionMethods
{
    [return: NotNullIfNotNull(nameof(value))]
    public static ProjectName? ToProjectName(this string? value) => value == null ? null : new ProjectName(value);
}
