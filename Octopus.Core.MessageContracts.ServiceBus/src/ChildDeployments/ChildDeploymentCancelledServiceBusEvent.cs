/*
 * Announces that a child deployment was cancelled. It carries the external task, the space, the
 * parent and child server tasks and the child deployment, plus any output variables the child
 * produced. The public constructor takes every value. The protected JSON constructor omits the
 * variables and chains to the public one with an empty array. The identifiers are get-only, while
 * OutputVariables keeps a private setter so it can still be assigned after construction.
 */
using System;
using Newtonsoft.Json;
using Octopus.Server.MessageContracts;
using Octopus.Server.MessageContracts.Features.Projects.Releases.Deployments;
using Octopus.Server.MessageContracts.Features.ServerTasks;
using Octopus.Server.MessageContracts.Features.Spaces;
using Octopus.ServiceBus.Abstractions;

namespace Octopus.Core.MessageContracts.ServiceBus.ChildDeployments
{
    public class ChildDeploymentCancelledServiceBusEvent : IChildDeploymentCompletedServiceBusEvent
    {
        public ChildDeploymentCancelledServiceBusEvent(
            ExternalServerTaskId externalId,
            SpaceId spaceId,
            ServerTaskId parentServerTaskId,
            ServerTaskId childServerTaskId,
            DeploymentId childDeploymentId,
            OutputVariableDto[] outputVariables)
        {
            ExternalId = externalId;
            SpaceId = spaceId;
            ParentServerTaskId = parentServerTaskId;
            ChildServerTaskId = childServerTaskId;
            ChildDeploymentId = childDeploymentId;
            OutputVariables = outputVariables;
        }

        /// <summary>
        /// Deserialization enters through this constructor. Because the variables are not a
        /// parameter here, OutputVariables starts as an empty array rather than null and can only
        /// be replaced afterwards through its private setter.
        /// </summary>
        [JsonConstructor]
        protected ChildDeploymentCancelledServiceBusEvent(
            ExternalServerTaskId externalId,
            SpaceId spaceId,
            ServerTaskId parentServerTaskId,
            ServerTaskId childServerTaskId,
            DeploymentId childDeploymentId)
            : this(externalId, spaceId, parentServerTaskId, childServerTaskId, childDeploymentId, Array.Empty<OutputVariableDto>())
        {
        }
        
        public ExternalServerTaskId ExternalId { get; }

        public SpaceId SpaceId { get; }
        
        public ServerTaskId ParentServerTaskId { get; }

        public ServerTaskId ChildServerTaskId { get; }

        public DeploymentId ChildDeploymentId { get; }
        
        /// <summary>
        /// Marked as a data bus property.
        /// </summary>
        [DataBusProperty]
        public OutputVariableDto[] OutputVariables { get; private set; }

        /// <summary>
        /// Code that reads this event through IHaveServerTaskId gets the parent task id, not the
        /// child's.
        /// </summary>
        ServerTaskId IHaveServerTaskId.ServerTaskId => ParentServerTaskId;
    }
}
