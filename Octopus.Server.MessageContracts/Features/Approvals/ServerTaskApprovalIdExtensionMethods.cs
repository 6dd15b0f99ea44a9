/*
 * Converts a string to a ServerTaskApprovalId; null gives null, and the return attribute states
 * this for nullable analysis.
 */
using System.Diagnostics.CodeAnalysis;

namespace Octopus.Server.MessageContracts.Features.Approvals;

public static class ServerTaskApprovalIdExtensionMethods
{
    [return: NotNullIfNotNull(nameof(value))]
    public static ServerTaskApprovalId? ToServerTaskApprovalId(this string? value) => value == null ? null : new ServerTaskApprovalId(value);
}
