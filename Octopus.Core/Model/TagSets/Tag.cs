using Octopus.Server.MessageContracts.Features.TagSets;

namespace Octopus.Core.Model.TagSets;

/// <summary>A tag of a tag set; its id is the canonical name "Tag set/Tag".</summary>
public class Tag(string id, string name) : Octopus.Data.Model.IId
{
    public string Id { get; private set; } = id;
    public string Name { get; private set; } = name;

    public Tag WithId(string id)
    {
        Id = id;
        return this;
    }
    public Tag(TagCanonicalId id, TagCanonicalName name) : this(id.Value, name.Value)
    {
    }

    public string? Description { get; init; }
    public string? Color { get; init; }
    public int SortOrder { get; init; }
}
