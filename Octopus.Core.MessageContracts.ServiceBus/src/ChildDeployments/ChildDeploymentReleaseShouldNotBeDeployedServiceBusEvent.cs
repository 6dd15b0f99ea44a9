/*
 * Outcome event stating that the child deployment's release should not be deployed, with a text
 * reason. It identifies the external task, the space and the parent task, and it carries no child
 * task because no child deployment is recorded. It is one implementation of
 * IChildDeploymentCreationOutcomeServiceBusEvent.
 */
using Octopus.Server.MessageContracts;
using Octopus.Server.MessageContracts.Features.ServerTasks;
using Octopus.Server.MessageContracts.Features.Spaces;

namespace Octopus.Core.MessageContracts.ServiceBus.ChildDeployments
{
    public class ChildDeploymentReleaseShouldNotBeDeployedServiceBusEvent : IChildDeploymentCreationOutcomeServiceBusEvent
    {
        public ChildDeploymentReleaseShouldNotBeDeployedServiceBusEvent(
            ExternalServerTaskId externalId,
            SpaceId spaceId,
            ServerTaskId parentServerTaskId,
            string reason)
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
        /// Interface consumers receive the parent task id.
        /// </summary>
        ServerTaskId IHaveServerTaskId.ServerTaskId => ParentServerTaskId;
    }
}
