/*
 * Announces that a child deployment failed. It carries the same identifiers as the cancelled event
 * and the output variables the child produced. The public constructor takes every value. The
 * protected JSON constructor drops the variables and chains with an empty array. All identifiers
 * are read-only, and OutputVariables alone has a private setter.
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
    public class ChildDeploymentFailedServiceBusEvent : IChildDeploymentCompletedServiceBusEvent
    {
        public ChildDeploymentFailedServiceBusEvent(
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
        /// Used for deserialization. Since no variables are passed in, OutputVariables begins as an
        /// empty array instead of null, and only its private setter can change it later.
        /// </summary>
        [JsonConstructor]
        protected ChildDeploymentFailedServiceBusEvent(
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
        /// Readers going through IHaveServerTaskId receive the parent task id rather than the
        /// child's.
        /// </summary>
        ServerTaskId IHaveServerTaskId.ServerTaskId => ParentServerTaskId;
    }
}
