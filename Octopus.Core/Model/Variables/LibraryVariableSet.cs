using Octopus.Core.Model.Spaces;
using Octopus.Data.Model;
using Octopus.Server.MessageContracts.Features.Spaces;

namespace Octopus.Core.Model.Variables;

/// <summary>A set of variables in a space's library, which projects include.</summary>
public class LibraryVariableSet(string id, SpaceId spaceId, string name, string variableSetId) : IId, INamed, IMayHaveSpace
{
    public string Id { get; private set; } = id;
    public SpaceId SpaceId { get; private set; } = spaceId;
    public string Name { get; private set; } = name;
    public string VariableSetId { get; private set; } = variableSetId;

    SpaceId? IMayHaveSpace.SpaceId => SpaceId;
}
