/*
 * Event announcing that a server task completed, identified by task and space. It implements both
 * the Octopus and NServiceBus event interfaces, with get-only properties set once in the
 * constructor.
 */
using NServiceBus;
using Octopus.Server.MessageContracts;
using Octopus.Server.MessageContracts.Features.ServerTasks;
using Octopus.Server.MessageContracts.Features.Spaces;

namespace Octopus.Core.MessageContracts.ServiceBus
{
    [MessageContract]
    public class ServerTaskCompletedEvent : Octopus.Server.MessageContracts.IEvent, NServiceBus.IEvent, IHaveServerTaskId, IHaveSpaceId
    {
        public ServerTaskCompletedEvent(ServerTaskId serverTaskId, SpaceId spaceId)
        {
            ServerTaskId = serverTaskId;
            SpaceId = spaceId;
        }

        public ServerTaskId ServerTaskId { get; }

        public SpaceId SpaceId { get; }
    }
}
