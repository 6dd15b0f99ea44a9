/*
 * Reports that creating a child deployment failed for a parent server task. It holds the external
 * task id, the space, the parent task id and a reason string. Unlike the created event, it has no
 * child task or deployment id.
 */
using Octopus.Server.MessageContracts.Features.ServerTasks;
using Octopus.Server.MessageContracts.Features.Spaces;

namespace Octopus.Core.MessageContracts.ServiceBus.ChildDeployments
{
    public class ChildDeploymentCreationFailedServiceBusEvent : IChildDeploymentCreationOutcomeServiceBusEvent
    {
        public ChildDeploymentCreationFailedServiceBusEvent(ExternalServerTaskId externalId, SpaceId spaceId, ServerTaskId parentServerTaskId, string reason)
        {
            ExternalId = externalId;
            SpaceId = spaceId;
            ParentServerTaskId = parentServerTaskId;
            Reason = reason;
        }

        public ExternalServerTaskId ExternalId { get; }
        
        public SpaceId SpaceId { get; }
        
        public ServerTaskId ParentServerTaskId { get; }
        
        public string Reason { get; }
        
        /// <summary>
        /// IHaveServerTaskId resolves to the parent task.
        /// </summary>
        ServerTaskId IHaveServerTaskId.ServerTaskId => ParentServerTaskId;
    }
}
