/*
 * Completion event for a child deployment that succeeded; it carries the parent and child task
 * ids, the child deployment, its output variables and a warnings-or-errors flag. The public
 * constructor takes every value. The protected JSON constructor omits the output variables and
 * chains to the public one with an empty array, so a deserialized instance starts with no
 * variables.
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
    public class ChildDeploymentSucceededServiceBusEvent : IChildDeploymentCompletedServiceBusEvent
    {
        public ChildDeploymentSucceededServiceBusEvent(
            ExternalServerTaskId externalId,
            SpaceId spaceId,
            ServerTaskId parentServerTaskId,
            ServerTaskId childServerTaskId,
            DeploymentId childDeploymentId,
            OutputVariableDto[] outputVariables,
            bool hasWarningsOrErrors)
        {
            ExternalId = externalId;
            SpaceId = spaceId;
            ParentServerTaskId = parentServerTaskId;
            ChildServerTaskId = childServerTaskId;
            ChildDeploymentId = childDeploymentId;
            OutputVariables = outputVariables;
            HasWarningsOrErrors = hasWarningsOrErrors;
        }

        /// <summary>
        /// Newtonsoft.Json uses this constructor. OutputVariables then holds Array.Empty until
        /// something assigns it through the private setter, so a reader that skips that assignment
        /// sees zero variables rather than null.
        /// </summary>
        [JsonConstructor]
        protected ChildDeploymentSucceededServiceBusEvent(
            ExternalServerTaskId externalId,
            SpaceId spaceId,
            ServerTaskId parentServerTaskId,
            ServerTaskId childServerTaskId,
            DeploymentId childDeploymentId,
            bool hasWarningsOrErrors) : this(externalId, spaceId, parentServerTaskId, childServerTaskId,
            childDeploymentId, Array.Empty<OutputVariableDto>(), hasWarningsOrErrors)
        {
        }

        public ExternalServerTaskId ExternalId { get; }

        public SpaceId SpaceId { get; }

        public ServerTaskId ParentServerTaskId { get; }

        public ServerTaskId ChildServerTaskId { get; }

        public DeploymentId ChildDeploymentId { get; }

        /// <summary>
        /// DataBusProperty marks the array for separate data bus handling, which fits why the JSON
        /// constructor does not take it; the private setter is the only way to replace it after
        /// construction.
        /// </summary>
        [DataBusProperty]
        public OutputVariableDto[] OutputVariables { get; private set; }

        /// <summary>
        /// A true value means the child run succeeded but reported warnings or errors.
        /// </summary>
        public bool HasWarningsOrErrors { get; }
        
        /// <summary>
        /// Interface consumers receive the parent task id, not ChildServerTaskId.
        /// </summary>
        ServerTaskId IHaveServerTaskId.ServerTaskId => ParentServerTaskId;
    }
}
