using Octopus.Server.MessageContracts.Features.Spaces;

namespace Octopus.Core.Model;

/// <summary>A document that can be moved to another space, as an import does.</summary>
public interface ICanChangeSpace
{
    SpaceId? SpaceId { get; }
    void ChangeSpaceId(SpaceId? spaceId);
}
