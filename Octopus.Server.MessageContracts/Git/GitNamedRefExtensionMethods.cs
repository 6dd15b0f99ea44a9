/*
 * Turns a string into a GitNamedRef; a null string gives null, which the attribute tells the
 * compiler.
 */
using System.Diagnostics.CodeAnalysis;

namespace Octopus.Server.MessageContracts.Git;

public static class GitNamedRefExtensionMethods
{
    [return: NotNullIfNotNull(nameof(value))]
    public static GitNamedRef? ToGitNamedRef(this string? value) => value == null ? null : new GitNamedRef(value);
}
