namespace Octopus.Server.MessageContracts.Features.Spaces;

/// <summary>A message that names the space it belongs to.</summary>
public interface IHaveSpaceId
{
    SpaceId SpaceId { get; }
}
