/*
 * Turns a string into a TeamId; null stays null, and the attribute tells the compiler so.
 */
using System.Diagnostics.CodeAnalysis;

namespace Octopus.Server.MessageContracts.Features.Teams;

public static class TeamIdExtensionMethods
{
    [return: NotNullIfNotNull(nameof(value))]
    public static TeamId? ToTeamId(this string? value) => value == null ? null : new TeamId(value);
}
