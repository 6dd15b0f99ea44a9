using Octopus.TinyTypes;

namespace Octopus.Server.MessageContracts.Features.Users;

/// <summary>The id of a user.</summary>
public class UserId : CaseInsensitiveStringTinyType, IIdTinyType
{
    public UserId(string value) : base(value)
    {
    }
}
