using Octopus.TinyTypes;

namespace Octopus.Server.MessageContracts.Features.TagSets;

/// <summary>A tag set's id or its name.</summary>
public class TagSetIdOrName : CaseInsensitiveStringTinyType, IIdOrNameTinyType
{
    public TagSetIdOrName(string value) : base(value)
    {
    }
}
