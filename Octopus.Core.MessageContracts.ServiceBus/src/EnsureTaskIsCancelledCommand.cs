/*
 * Asks, as an NServiceBus command, that a server task end up cancelled, carrying the task id and
 * the NodaTime instant taken as its cancellation time.
 */
using NodaTime;
using NServiceBus;
using Octopus.Server.MessageContracts.Features.ServerTasks;

namespace Octopus.Core.MessageContracts.ServiceBus
{
    public class EnsureTaskIsCancelledCommand : ICommand
    {
        public EnsureTaskIsCancelledCommand(ServerTaskId serverTaskId, Instant cancelledTime)
        {
            ServerTaskId = serverTaskId;
            CancelledTime = cancelledTime;
        }

        public ServerTaskId ServerTaskId { get; }
        public Instant CancelledTime { get; }
    }
}
