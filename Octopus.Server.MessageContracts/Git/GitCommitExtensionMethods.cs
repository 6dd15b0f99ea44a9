/*
 * Turns a string into a GitCommit without checking LooksLikeACommit; null stays null, as the
 * attribute says.
 */
using System.Diagnostics.CodeAnalysis;

namespace Octopus.Server.MessageContracts.Git;

public static class GitCommitExtensionMethods
{
    [return: NotNullIfNotNull(nameof(value))]
    public static GitCommit? ToGitCommit(this string? value) => value == null ? null : new GitCommit(value);
}
