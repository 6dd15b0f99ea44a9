/*
 * Reports, as an event, that a guidance interruption was submitted. It carries the whole
 * GuidanceInterruptionDto, including its outcome, completion time and responsible user, alongside
 * the task and space ids exposed through IHaveServerTaskId and IHaveSpaceId.
 */
using Octopus.Server.MessageContracts;
using Octopus.Server.MessageContracts.Features.ServerTasks;
using Octopus.Server.MessageContracts.Features.Spaces;

namespace Octopus.Core.MessageContracts.ServiceBus
{
    [MessageContract]
    public class GuidanceInterruptionSubmittedEvent : IEvent, IHaveServerTaskId, IHaveSpaceId
    {
        public GuidanceInterruptionSubmittedEvent(ServerTaskId serverTaskId, SpaceId spaceId, GuidanceInterruptionDto interruptionDto)
        {
            ServerTaskId = serverTaskId;
            SpaceId = spaceId;
            InterruptionDto = interruptionDto;
        }

        public ServerTaskId ServerTaskId { get; }
        public SpaceId SpaceId { get; }
        public GuidanceInterruptionDto InterruptionDto { get; }
    }
}
