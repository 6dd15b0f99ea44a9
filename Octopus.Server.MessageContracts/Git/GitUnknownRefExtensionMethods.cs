/*
 * Turns a string into a GitUnknownRef; a null string gives null, which the attribute tells the
 * compiler.
 */
using System.Diagnostics.CodeAnalysis;

namespace Octopus.Server.MessageContracts.Git;

public static class GitUnknownRefExtensionMethods
{
    [return: NotNullIfNotNull(nameof(value))]
    public static GitUnknownRef? ToGitUnknownRef(this string? value) => value == null ? null : new GitUnknownRef(value);
}
