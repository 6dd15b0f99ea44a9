using Octopus.TinyTypes;

namespace Octopus.Server.MessageContracts.Features.TagSets;

/// <summary>A tag named with its tag set, as "Tag set/Tag".</summary>
public class TagCanonicalName : CaseInsensitiveStringTinyType
{
    public TagCanonicalName(string value) : base(value)
    {
    }

    /// <summary>The part before the first '/'.</summary>
    public TagSetName TagSetName => new(Value.Substring(0, Value.IndexOf('/')));

    /// <summary>The part after the first '/'.</summary>
    public TagName TagName => new(Value.Substring(Value.IndexOf('/') + 1));
}
