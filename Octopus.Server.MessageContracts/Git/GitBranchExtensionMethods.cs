/*
 * Turns a string into a GitBranch; null stays null, and the attribute tells the compiler so.
 */
using System.Diagnostics.CodeAnalysis;

namespace Octopus.Server.MessageContracts.Git;

public static class GitBranchExtensionMethods
{
    [return: NotNullIfNotNull(nameof(value))]
    public static GitBranch? ToGitBranch(this string? value) => value == null ? null : new GitBranch(value);
}
