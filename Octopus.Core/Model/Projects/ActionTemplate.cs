using Octopus.Core.Model.Spaces;
using Octopus.Data.Model;
using Octopus.Server.MessageContracts.Features.Spaces;
using Octopus.Variables;

namespace Octopus.Core.Model.Projects;

/// <summary>A step template of a space: an action's type and properties that steps can use.</summary>
public class ActionTemplate(string id, SpaceId spaceId, string name) : IId, INamed, IMayHaveSpace
{
    public string Id { get; private set; } = id;
    public SpaceId SpaceId { get; private set; } = spaceId;
    public string Name { get; private set; } = name;
    public string? CommunityActionTemplateId { get; private set; }
    public PropertiesDictionary Properties { get; private set; } = new();

    SpaceId? IMayHaveSpace.SpaceId => SpaceId;
}
