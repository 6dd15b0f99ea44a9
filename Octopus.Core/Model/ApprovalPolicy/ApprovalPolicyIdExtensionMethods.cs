/*
 * Turns a string into an ApprovalPolicyId, passing null through; the attribute marks a non-null
 * input as giving a non-null result.
 */
using System.Diagnostics.CodeAnalysis;

namespace Octopus.Core.Model.ApprovalPolicy
{
    public static class ApprovalPolicyIdExtensionMethods
    {
        [return: NotNullIfNotNull(nameof(value))]
        public static ApprovalPolicyId? ToApprovalPolicyId(this string? value) => value == null ? null : new ApprovalPolicyId(value);
    }
}
