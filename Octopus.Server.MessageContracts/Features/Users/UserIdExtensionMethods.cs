/*
 * Turns a string into a UserId; null stays null, and the attribute tells the compiler so.
 */
using System.Diagnostics.CodeAnalysis;

namespace Octopus.Server.MessageContracts.Features.Users;

public static class UserIdExtensionMethods
{
    [return: NotNullIfNotNull(nameof(value))]
    public static UserId? ToUserId(this string? value) => value == null ? null : new UserId(value);
}
