/*
 * Converts a nullable string to a ServerTaskId. Null yields null, and anything else is wrapped as
 * given.
 */
using System.Diagnostics.CodeAnalysis;

namespace Octopus.Server.MessageContracts.Features.ServerTasks;

public static class ServerTaskIdExtensionMethods
{
    [return: NotNullIfNotNull(nameof(value))]
    public static ServerTaskId? ToServerTaskId(this string? value) => value == null ? null : new ServerTaskId(value);
}
