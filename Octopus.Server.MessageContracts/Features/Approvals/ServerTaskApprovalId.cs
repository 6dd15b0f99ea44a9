using Octopus.Server.MessageContracts;
using Octopus.TinyTypes;

namespace Octopus.Server.MessageContracts.Features.Approvals;

/// <summary>The id of the approval record of a server task.</summary>
public class ServerTaskApprovalId : CaseInsensitiveStringTinyType, IIdTinyType
{
    public ServerTaskApprovalId(string value) : base(value)
    {
    }
}
