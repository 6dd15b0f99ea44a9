using Octopus.Server.MessageContracts;
using Octopus.TinyTypes;

namespace Octopus.Server.MessageContracts.Features.Approvals;

/// <summary>The id of an approval provider (an ITSM integration or the built-in approvals).</summary>
public class ApprovalProviderId : CaseInsensitiveStringTinyType, IIdTinyType
{
    public ApprovalProviderId(string value) : base(value)
    {
    }
}
