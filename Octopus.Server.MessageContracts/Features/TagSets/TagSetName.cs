using Octopus.TinyTypes;

namespace Octopus.Server.MessageContracts.Features.TagSets;

/// <summary>The name of a tag set.</summary>
public class TagSetName : CaseInsensitiveStringTinyType
{
    public TagSetName(string value) : base(value)
    {
    }
}
