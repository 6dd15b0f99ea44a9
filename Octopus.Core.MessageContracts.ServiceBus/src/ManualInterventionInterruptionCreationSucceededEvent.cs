/*
 * Reports, as an event, that a manual intervention interruption was created. It pairs the
 * ExternalInterruptionId sent with the create command with the InterruptionId of the new
 * interruption. The task and space ids are exposed through IHaveServerTaskId and IHaveSpaceId, and
 * every value is fixed at construction.
 */
using Octopus.Server.MessageContracts;
using Octopus.Server.MessageContracts.Features.ServerTasks;
using Octopus.Server.MessageContracts.Features.Spaces;

namespace Octopus.Core.MessageContracts.ServiceBus
{
    [MessageContract]
    public class ManualInterventionInterruptionCreationSucceededEvent : IEvent, IHaveServerTaskId, IHaveSpaceId
    {
        public ManualInterventionInterruptionCreationSucceededEvent(ServerTaskId serverTaskId, SpaceId spaceId, ExternalInterruptionId externalInterruptionId, InterruptionId interruptionId)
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
