/*
 * Event announcing that a server task was cancelled, identified by task and space. It implements
 * both the Octopus and NServiceBus event interfaces, so it counts as an event to each of them.
 */
using NServiceBus;
using Octopus.Server.MessageContracts;
using Octopus.Server.MessageContracts.Features.ServerTasks;
using Octopus.Server.MessageContracts.Features.Spaces;

namespace Octopus.Core.MessageContracts.ServiceBus
{
    [MessageContract]
    public class ServerTaskCancelledServiceBusEvent : Octopus.Server.MessageContracts.IEvent, NServiceBus.IEvent, IHaveServerTaskId, IHaveSpaceId
    {
        public ServerTaskCancelledServiceBusEvent(ServerTaskId serverTaskId, SpaceId spaceId)
        {
            ServerTaskId = serverTaskId;
            SpaceId = spaceId;
        }

        /// <summary>
        /// Get-only and set once in the constructor, so the event cannot be changed after it is
        /// created.
        /// </summary>
        public ServerTaskId ServerTaskId { get; }

        public SpaceId SpaceId { get; }
    }
}
