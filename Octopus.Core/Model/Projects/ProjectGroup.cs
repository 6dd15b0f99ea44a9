/*
 * Holds a project group's id, space, name, slug and description. The id and slug are fixed at
 * construction. Name, space and description change only through their Change methods, and the
 * explicit IMayHaveSpace member reports the space as nullable.
 */
using Octopus.Core.Model.Spaces;
using Octopus.Data.Model;
using Octopus.Server.MessageContracts.Features.Spaces;

namespace Octopus.Core.Model.Projects;

/// <summary>A named group of projects within a space.</summary>
public class ProjectGroup(string id, SpaceId spaceId, string name, string slug) : IId, INamed, IMayHaveSpace
{
    public string Id { get; private set; } = id;
    public SpaceId SpaceId { get; private set; } = spaceId;
    public string Name { get; private set; } = name;
    public string Slug { get; private set; } = slug;
    public string? Description { get; private set; }

    SpaceId? IMayHaveSpace.SpaceId => SpaceId;

    public void ChangeName(string name) => Name = name;

    public void ChangeSpaceId(SpaceId spaceId) => SpaceId = spaceId;

    public void ChangeDescription(string? description) => Description = description;
}
