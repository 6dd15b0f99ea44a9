using NServiceBus;
using Octopus.Server.MessageContracts;
using Octopus.Server.MessageContracts.Diagnostics;
using Octopus.Server.MessageContracts.Features.Spaces;

namespace Octopus.Core.MessageContracts.ServiceBus.DeletedSpacesCleanup
{
    /// <summary>
    /// Cleans up the records of a deleted space, should only be fired if the space resource is not found in that space.
    ///
    /// Fired by
    /// - Checks each deleted space assigned to it from <see cref="StartDeletedSpaceCleanupCommand"/> and fires this if it doesn't exist. It may be fired a second or more time if there is a fault in occurred when previously firing.
    /// </summary>
    public record CleanUpDeletedSpaceCommand(CorrelationId CorrelationId, SpaceId SpaceId) : ICommand;
}
