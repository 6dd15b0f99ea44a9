/*
 * Converts a string to an ApprovalProviderId; null gives null, and the return attribute states
 * this for nullable analysis.
 */
using System.Diagnostics.CodeAnalysis;

namespace Octopus.Server.MessageContracts.Features.Approvals;

public static class ApprovalProviderIdExtensionMethods
{
    [return: NotNullIfNotNull(nameof(value))]
    public static ApprovalProviderId? ToApprovalProviderId(this string? value) => value == null ? null : new ApprovalProviderId(value);
}
