using Octopus.TinyTypes;

namespace Octopus.Server.MessageContracts.Features.Teams;

/// <summary>The id of a team.</summary>
public class TeamId : CaseInsensitiveStringTinyType, IIdTinyType
{
    public TeamId(string value) : base(value)
    {
    }
}
