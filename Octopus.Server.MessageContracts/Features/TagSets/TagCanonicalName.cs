using Octopus.TinyTypes;

namespace Octopus.Server.MessageContracts.Features.TagSets;

/// <summary>A tag named with its tag set, as "Tag set/Tag".</summary>
public class TagCanonicalName : CaseInsensitiveStringTinyType
{
    public TagCanonicalName(string value) : base(value)
    {
    }
}
