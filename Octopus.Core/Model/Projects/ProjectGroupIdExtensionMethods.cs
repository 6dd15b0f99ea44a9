/*
 * Wraps a string in a ProjectGroupId and passes null through; the attribute tells nullable
 * analysis that non-null input gives non-null output.
 */
using System.Diagnostics.CodeAnalysis;
using Octopus.Server.MessageContracts.Features.ProjectGroups;

namespace Octopus.Core.Model.Projects;

public static class ProjectGroupIdExtensionMethods
{
    [return: NotNullIfNotNull(nameof(value))]
    public static ProjectGroupId? ToProjectGroupId(this string? value) => value == null ? null : new ProjectGroupId(value);
}
