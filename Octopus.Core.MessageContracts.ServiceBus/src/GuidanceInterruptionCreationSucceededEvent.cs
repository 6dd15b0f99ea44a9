/*
 * Reports, as an event, that a guidance interruption was created. It pairs the requester's
 * ExternalInterruptionId with the InterruptionId of the new interruption. The task and space ids
 * are exposed through IHaveServerTaskId and IHaveSpaceId, and all four values are fixed at
 * construction.
 */
using Octopus.Server.MessageContracts;
using Octopus.Server.MessageContracts.Features.ServerTasks;
using Octopus.Server.MessageContracts.Features.Spaces;

namespace Octopus.Core.MessageContracts.ServiceBus
{
    [MessageContract]
    public class GuidanceInterruptionCreationSucceededEvent : IEvent, IHaveServerTaskId, IHaveSpaceId
    {
        public GuidanceInterruptionCreationSucceededEvent(ServerTaskId serverTaskId, SpaceId spaceId, ExternalInterruptionId externalInterruptionId, InterruptionId interruptionId)
        {
            ServerTaskId = serverTaskId;
            SpaceId = spaceId;
            ExternalInterruptionId = externalInterruptionId;
            InterruptionId = interruptionId;
        }

        public ServerTaskId ServerTaskId { get; }
        public SpaceId SpaceId { get; }
        public ExternalInterruptionId ExternalInterruptionId { get; }
        public InterruptionId InterruptionId { get; }
    }
}
