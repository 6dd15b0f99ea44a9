/*
 * Completion event for a child deployment that timed out; it carries the parent and child task
 * ids, the child deployment and any output variables gathered. Its construction mirrors the
 * success event without the warnings flag. The protected JSON constructor chains to the public one
 * with an empty output-variable array, so deserialization starts from zero variables.
 */
using System;
using Newtonsoft.Json;
using Octopus.ServiceBus.Abstractions;
using Octopus.Server.MessageContracts;
using Octopus.Server.MessageContracts.Features.Projects.Releases.Deployments;
using Octopus.Server.MessageContracts.Features.ServerTasks;
using Octopus.Server.MessageContracts.Features.Spaces;

namespace Octopus.Core.MessageContracts.ServiceBus.ChildDeployments
{
    public class ChildDeploymentTimedOutServiceBusEvent : IChildDeploymentCompletedServiceBusEvent
    {
        public ChildDeploymentTimedOutServiceBusEvent(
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
        /// Newtonsoft.Json uses this constructor; OutputVariables stays empty until assigned
        /// through the private setter, never null.
        /// </summary>
        [JsonConstructor]
        protected ChildDeploymentTimedOutServiceBusEvent(
            ExternalServerTaskId externalId,
            SpaceId spaceId,
            ServerTaskId parentServerTaskId,
            ServerTaskId childServerTaskId,
            DeploymentId childDeploymentId) : this(externalId, spaceId, parentServerTaskId, childServerTaskId,
            childDeploymentId, Array.Empty<OutputVariableDto>())
        {
        }

        public ExternalServerTaskId ExternalId { get; }

        public SpaceId SpaceId { get; }

        public ServerTaskId ParentServerTaskId { get; }

        public ServerTaskId ChildServerTaskId { get; }

        public DeploymentId ChildDeploymentId { get; }

        /// <summary>
        /// Marked for data bus handling and settable only from inside the class after construction.
        /// </summary>
        [DataBusProperty]
        public OutputVariableDto[] OutputVariables { get; private set; }
        
        /// <summary>
        /// Interface consumers receive the parent task id.
        /// </summary>
        ServerTaskId IHaveServerTaskId.ServerTaskId => ParentServerTaskId;
    }
}
