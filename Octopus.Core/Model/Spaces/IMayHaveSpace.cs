using Octopus.Server.MessageContracts.Features.Spaces;

namespace Octopus.Core.Model.Spaces;

/// <summary>A document that belongs to a space, or to none (the system) when SpaceId is null.</summary>
public interface IMayHaveSpace
{
    SpaceId? SpaceId { get; }
}
