/*
 * Strongly typed approval id whose value compares without regard to case.
 */
using Octopus.TinyTypes;

namespace Octopus.Core.Model.Approvals
{
    public class ApprovalId : CaseInsensitiveStringTinyType
    {
        public ApprovalId(string value) : base(value)
        {
        }
    }
}
