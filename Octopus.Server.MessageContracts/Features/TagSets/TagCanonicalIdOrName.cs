using Octopus.TinyTypes;

namespace Octopus.Server.MessageContracts.Features.TagSets;

/// <summary>A tag named by its canonical id ("TagSets-1/Tags-2") or its canonical name ("Region/West").</summary>
public class TagCanonicalIdOrName : CaseInsensitiveStringTinyType
{
    public TagCanonicalIdOrName(string value) : base(value)
    {
    }

    /// <summary>The part before the first '/'.</summary>
    public TagSetIdOrName TagSetIdOrName => new(Value.Substring(0, Value.IndexOf('/')));
}
