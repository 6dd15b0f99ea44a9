using Octopus.TinyTypes;

namespace Octopus.Server.MessageContracts.Features.TagSets;

/// <summary>The id of a tag set.</summary>
public class TagSetId : CaseInsensitiveStringTinyType, IIdTinyType
{
    public TagSetId(string value) : base(value)
    {
    }
}
