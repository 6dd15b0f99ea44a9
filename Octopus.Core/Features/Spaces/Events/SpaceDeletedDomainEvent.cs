using Octopus.Core.Infrastructure.DomainEvents;
using Octopus.Server.MessageContracts.Features.Spaces;

namespace Octopus.Core.Features.Spaces.Events;

/// <summary>A space was deleted and its documents removed.</summary>
public class SpaceDeletedDomainEvent(SpaceId spaceId) : DomainEvent
{
    public SpaceId SpaceId { get; } = spaceId;
}
