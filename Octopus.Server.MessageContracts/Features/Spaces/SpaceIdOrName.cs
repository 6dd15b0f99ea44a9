using Octopus.TinyTypes;

namespace Octopus.Server.MessageContracts.Features.Spaces;

/// <summary>A space named by its id or by its name.</summary>
public class SpaceIdOrName : CaseInsensitiveStringTinyType, IIdOrNameTinyType
{
    public SpaceIdOrName(string value) : base(value)
    {
    }
}
