using Octopus.TinyTypes;

namespace Octopus.Server.MessageContracts.Features.TagSets;

/// <summary>The id of a tag within its tag set.</summary>
public class TagId : CaseInsensitiveStringTinyType
{
    public TagId(string value) : base(value)
    {
    }
}
