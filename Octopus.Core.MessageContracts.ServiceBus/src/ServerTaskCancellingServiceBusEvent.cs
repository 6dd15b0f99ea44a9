/*
 * Defines NServiceBus events announcing that a server task is being cancelled: an older form
 * carrying only the task id, and a second version that also carries the space id and exposes both
 * through the IHaveSpaceId and IHaveServerTaskId interfaces.
 */
using System;
using NServiceBus;
using Octopus.Server.MessageContracts.Features.ServerTasks;
using Octopus.Server.MessageContracts.Features.Spaces;

namespace Octopus.Core.MessageContracts.ServiceBus
{
    [Obsolete("This event is obsolete. Use ServerTaskCancellingServiceBusEventV2 instead.")]
    public class ServerTaskCancellingServiceBusEvent : IEvent
    {
        public ServerTaskCancellingServiceBusEvent(ServerTaskId serverTaskId)
        {
            ServerTaskId = serverTaskId;
        }

        public ServerTaskId ServerTaskId { get; }
    }

    public class ServerTaskCancellingServiceBusEventV2 : IEvent, IHaveSpaceId, IHaveServerTaskId
    {
        public ServerTaskCancellingServiceBusEventV2(ServerTaskId serverTaskId, SpaceId spaceId)
        {
            ServerTaskId = serverTaskId;
            SpaceId = spaceId;
        }

        public ServerTaskId ServerTaskId { get; }

        /// <summary>
        /// Unlike ServerTaskId, SpaceId has a public setter, so it can be replaced after
        /// construction.
        /// </summary>
        public SpaceId SpaceId { get; set; }
    }
}
