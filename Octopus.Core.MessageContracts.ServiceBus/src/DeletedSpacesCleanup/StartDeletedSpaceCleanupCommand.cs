using NServiceBus;
using Octopus.Server.MessageContracts;

namespace Octopus.Core.MessageContracts.ServiceBus.DeletedSpacesCleanup
{
    /// <summary>
    /// Fired by
    /// - The server start up job which will fire this without limit if the deleted space cleanup is enabled.
    /// </summary>
    public record StartDeletedSpaceCleanupCommand() : ICommand;
}
