/*
 * Holds a space's named set of tags and lets callers move it to another space, replace its tags or
 * add one.
 */
using Octopus.Server.MessageContracts.Features.TagSets;
using System.Collections.Generic;
using Octopus.Core.Model.Spaces;
using Octopus.Data.Model;
using Octopus.Server.MessageContracts.Features.Spaces;

namespace Octopus.Core.Model.TagSets;

/// <summary>A set of tags that tenants are tagged with.</summary>
public class TagSet(string id, SpaceId spaceId, string name) : IId, INamed, IMayHaveSpace
{
    public string Id { get; private set; } = id;
    public SpaceId SpaceId { get; private set; } = spaceId;
    public string Name { get; private set; } = name;
    public List<Tag> Tags { get; private set; } = [];
    public TagSetTypes Type { get; init; }

    public void ChangeSpaceId(SpaceId spaceId) => SpaceId = spaceId;
    /// <summary>
    /// Copies the given tags into a new list, so later changes to the passed sequence do not affect
    /// the set.
    /// </summary>
    public void ChangeTags(IEnumerable<Tag> tags) => Tags = [.. tags];
    public void WithId(string id) => Id = id;

    /// <summary>
    /// Appends the tag at the end whatever its sort order, and returns it so the caller can use the
    /// new tag.
    /// </summary>
    public Tag AddTag(string id, string name, string? description, string color, int sortOrder)
    {
        var tag = new Tag(id, name) { Description = description, Color = color, SortOrder = sortOrder };
        Tags.Add(tag);
        return tag;
    }

    SpaceId? IMayHaveSpace.SpaceId => SpaceId;
}
