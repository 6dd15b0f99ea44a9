using Octopus.TinyTypes;

namespace Octopus.Server.MessageContracts.Features.Users;

/// <summary>The id of an invitation.</summary>
public class InvitationId : CaseInsensitiveStringTinyType, IIdTinyType
{
    public InvitationId(string value) : base(value)
    {
    }
}
