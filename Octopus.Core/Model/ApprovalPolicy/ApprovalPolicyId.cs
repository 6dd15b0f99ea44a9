/*
 * Strongly typed approval policy id whose value compares without regard to case.
 */
using Octopus.TinyTypes;

namespace Octopus.Core.Model.ApprovalPolicy
{
    public class ApprovalPolicyId : CaseInsensitiveStringTinyType
    {
        public ApprovalPolicyId(string value) : base(value)
        {
        }
    }
}
