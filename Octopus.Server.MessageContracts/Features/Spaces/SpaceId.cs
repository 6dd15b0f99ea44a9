using Octopus.TinyTypes;

namespace Octopus.Server.MessageContracts.Features.Spaces;

/// <summary>The id of a space.</summary>
public class SpaceId : CaseInsensitiveStringTinyType, IIdTinyType
{
    public SpaceId(string value) : base(value)
    {
    }
}
