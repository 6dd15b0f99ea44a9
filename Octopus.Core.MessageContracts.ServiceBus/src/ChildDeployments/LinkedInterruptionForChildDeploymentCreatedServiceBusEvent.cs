/*
 * Event published once the linked interruption for a child deployment exists, giving the new
 * interruption id, the parent and child tasks and the space. ChildInterruptionIds may be null, so
 * readers must check before use. The parent task property is named ParentTaskId here, unlike the
 * other contracts, but it fills the same interface slot.
 */
using Octopus.Server.MessageContracts;
using Octopus.Server.MessageContracts.Features.ServerTasks;
using Octopus.Server.MessageContracts.Features.Spaces;

namespace Octopus.Core.MessageContracts.ServiceBus.ChildDeployments
{
    [MessageContract]
    public class LinkedInterruptionForChildDeploymentCreatedServiceBusEvent : NServiceBus.IEvent, IHaveServerTaskId, IHaveSpaceId
    {
        public LinkedInterruptionForChildDeploymentCreatedServiceBusEvent(ServerTaskId parentTaskId,
            ServerTaskId childServerTaskId,
            SpaceId spaceId,
            InterruptionId interruptionId,
            InterruptionId[]? childInterruptionIds)
        {
            ParentTaskId = parentTaskId;
            ChildServerTaskId = childServerTaskId;
            SpaceId = spaceId;
            InterruptionId = interruptionId;
            ChildInterruptionIds = childInterruptionIds;
        }

        public ServerTaskId ParentTaskId { get; }
        public ServerTaskId ChildServerTaskId { get; }
        public SpaceId SpaceId { get; }
        public InterruptionId InterruptionId { get; }
        public InterruptionId[]? ChildInterruptionIds { get; }

        /// <summary>
        /// Interface consumers receive ParentTaskId, the parent task.
        /// </summary>
        ServerTaskId IHaveServerTaskId.ServerTaskId => ParentTaskId;
    }
}
