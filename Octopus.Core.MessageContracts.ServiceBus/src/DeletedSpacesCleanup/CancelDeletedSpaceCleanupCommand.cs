using NServiceBus;
using Octopus.Server.MessageContracts;
using Octopus.Server.MessageContracts.Diagnostics;

namespace Octopus.Core.MessageContracts.ServiceBus.DeletedSpacesCleanup
{
    /// <summary>
    /// Cancels active deleted space cleanup.
    ///
    /// Fired by
    /// - This message contract is only currently sent by the GraphQL calls. It stops the Deleted Space Cleanup from cleaning up anymore spaces when its finished processing its current one.
    /// </summary>
    public record CancelDeletedSpaceCleanupCommand(CorrelationId CorrelationId) : ICommand;
}
