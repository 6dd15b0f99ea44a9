using Octopus.Server.MessageContracts;
using Octopus.Server.MessageContracts.Diagnostics;
using Octopus.Server.MessageContracts.Features.Spaces;

namespace Octopus.Core.MessageContracts.ServiceBus.DeletedSpacesCleanup
{
    /// <summary>
    /// Announces that we've finished cleaning up all records related to a deleted space.
    ///
    /// Fired by
    /// - Fired by <see cref="CleanUpDeletedSpaceCommand"/> when all data associated with the deleted space or space ID has been cleaned up including tenant and user role assignments.
    /// </summary>
    public record SpaceCleanupCompletedEvent(CorrelationId CorrelationId, SpaceId SpaceId) : IEvent;
}
