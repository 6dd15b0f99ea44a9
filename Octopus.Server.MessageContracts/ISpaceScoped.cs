using Octopus.Server.MessageContracts.Features.Spaces;

namespace Octopus.Server.MessageContracts;

/// <summary>A message that acts within one space.</summary>
public interface ISpaceScoped
{
    SpaceId SpaceId { get; }
}
