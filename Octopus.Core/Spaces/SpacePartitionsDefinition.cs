using Octopus.Server.MessageContracts.Features.Spaces;

namespace Octopus.Core.Spaces;

/// <summary>The space partition that queries are limited to.</summary>
public class SpacePartitionsDefinition
{
    SpacePartitionsDefinition(SpaceId spaceId)
    {
        SpaceId = spaceId;
    }

    public SpaceId SpaceId { get; }

    public static SpacePartitionsDefinition SpecificSpace(SpaceId spaceId) => new(spaceId);
}
