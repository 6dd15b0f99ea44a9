/*
 * An NServiceBus command that carries a snapshot count of the updates received.
 */
using NServiceBus;

namespace Octopus.Server.ExecutionsV2.MessageContracts.ServiceBus
{
    public interface IVerifyLongRunningOperationCommand : ICommand
    {
        int UpdatesReceivedCountSnapshot { get; }
    }
}
