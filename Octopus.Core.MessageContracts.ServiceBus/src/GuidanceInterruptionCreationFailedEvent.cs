/*
 * Reports, as an event, that creating a guidance interruption failed, with the error message as
 * plain text. It carries the ExternalInterruptionId from the create request so the failure can be
 * tied back to it. The task and space ids are exposed through IHaveServerTaskId and IHaveSpaceId.
 */
using Octopus.Server.MessageContracts;
using Octopus.Server.MessageContracts.Features.ServerTasks;
using Octopus.Server.MessageContracts.Features.Spaces;

namespace Octopus.Core.MessageContracts.ServiceBus
{
    [MessageContract]
    public class GuidanceInterruptionCreationFailedEvent : IEvent, IHaveServerTaskId, IHaveSpaceId
    {
        public GuidanceInterruptionCreationFailedEvent(ServerTaskId serverTaskId, SpaceId spaceId, ExternalInterruptionId externalInterruptionId, string errorMessage)
        {
            ServerTaskId = serverTaskId;
            SpaceId = spaceId;
            ExternalInterruptionId = externalInterruptionId;
            ErrorMessage = errorMessage;
        }

        public ServerTaskId ServerTaskId { get; }
        public SpaceId SpaceId { get; }
        public ExternalInterruptionId ExternalInterruptionId { get; }
        public string ErrorMessage { get; }
    }
}
