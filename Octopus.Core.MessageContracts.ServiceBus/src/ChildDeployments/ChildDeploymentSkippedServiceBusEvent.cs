/*
 * Outcome event stating that a child deployment was skipped, with a text reason. It carries the
 * same identifiers as the should-not-be-deployed outcome and implements the same creation-outcome
 * interface, so handlers must check the concrete type to tell the two apart.
 */
using Octopus.Server.MessageContracts;
using Octopus.Server.MessageContracts.Features.ServerTasks;
using Octopus.Server.MessageContracts.Features.Spaces;

namespace Octopus.Core.MessageContracts.ServiceBus.ChildDeployments
{
    public class ChildDeploymentSkippedServiceBusEvent : IChildDeploymentCreationOutcomeServiceBusEvent
    {
        public ChildDeploymentSkippedServiceBusEvent(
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
