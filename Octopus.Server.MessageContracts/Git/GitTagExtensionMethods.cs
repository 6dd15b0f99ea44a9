/*
 * Turns a string into a GitTag; null stays null, and the attribute tells the compiler so.
 */
using System.Diagnostics.CodeAnalysis;

namespace Octopus.Server.MessageContracts.Git;

public static class GitTagExtensionMethods
{
    [return: NotNullIfNotNull(nameof(value))]
    public static GitTag? ToGitTag(this string? value) => value == null ? null : new GitTag(value);
}
