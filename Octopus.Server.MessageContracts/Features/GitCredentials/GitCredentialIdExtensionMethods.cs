/*
 * Wraps a string as a GitCredentialId; a null string gives null, and the attribute tells nullable
 * analysis that non-null input gives non-null output.
 */
using System.Diagnostics.CodeAnalysis;

namespace Octopus.Server.MessageContracts.Features.GitCredentials;

public static class GitCredentialIdExtensionMethods
{
    [return: NotNullIfNotNull(nameof(value))]
    public static GitCredentialId? ToGitCredentialId(this string? value) => value == null ? null : new GitCredentialId(value);
}
