/*
 * Carries the space and id of a deleted tenant, not the tenant itself, to the handlers of this
 * domain event.
 */
using Octopus.Core.Infrastructure.DomainEvents;
using Octopus.Server.MessageContracts.Features.Spaces;
using Octopus.Server.MessageContracts.Features.Tenants;

namespace Octopus.Core.Model.Tenants.Events;

/// <summary>A tenant was deleted.</summary>
public class TenantDeletedDomainEvent(SpaceId spaceId, TenantId tenantId) : DomainEvent
{
    public SpaceId SpaceId { get; } = spaceId;
    public TenantId TenantId { get; } = tenantId;
}
