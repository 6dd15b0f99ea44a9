using Octopus.TinyTypes;

namespace Octopus.Server.MessageContracts.Features.TagSets;

/// <summary>A tag's id with its tag set's, as "TagSets-1/Tags-2".</summary>
public class TagCanonicalId : CaseInsensitiveStringTinyType
{
    public TagCanonicalId(string value) : base(value)
    {
    }

    /// <summary>The part before the first '/'.</summary>
    public TagSetId TagSetId => new(Value.Substring(0, Value.IndexOf('/')));

    /// <summary>The part after the first '/'.</summary>
    public TagId TagId => new(Value.Substring(Value.IndexOf('/') + 1));
}
