/*
 * A named Git credential that always has a space.
 */
using Octopus.Core.Model.Spaces;
using Octopus.Data.Model;
using Octopus.Server.MessageContracts.Features.Spaces;

namespace Octopus.Core.Model.GitCredentials.Spaces;

/// <summary>A named Git credential kept in a space.</summary>
public class SpaceGitCredential(string id, SpaceId spaceId, string name) : IId, INamed, IMayHaveSpace
{
    public string Id { get; private set; } = id;
    public SpaceId SpaceId { get; private set; } = spaceId;
    public string Name { get; private set; } = name;

    /// <summary>
    /// The explicit implementation gives IMayHaveSpace the non-null SpaceId as a nullable value.
    /// </summary>
    SpaceId? IMayHaveSpace.SpaceId => SpaceId;

    /// <summary>
    /// This takes a non-null SpaceId, so a move can change the space but never clear it.
    /// </summary>
    public void ChangeSpaceId(SpaceId spaceId) => SpaceId = spaceId;
}
