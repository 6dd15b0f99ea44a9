using Octopus.TinyTypes;

namespace Octopus.Server.MessageContracts.Features.TagSets;

/// <summary>The name of a tag within its tag set.</summary>
public class TagName : CaseInsensitiveStringTinyType
{
    public TagName(string value) : base(value)
    {
    }
}
