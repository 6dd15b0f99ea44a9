/*
 * NServiceBus command asking for a child deployment to be created under a parent server task. It
 * carries the release to deploy in Variables and the parent's deployment options in
 * PropagatedParameters. The outcome events above describe the result.
 */
using Octopus.Server.MessageContracts;
using Octopus.Server.MessageContracts.Features.ServerTasks;
using Octopus.Server.MessageContracts.Features.Spaces;

namespace Octopus.Core.MessageContracts.ServiceBus.ChildDeployments
{
    public class CreateChildDeploymentCommand : NServiceBus.ICommand, IHaveServerTaskId, IHaveSpaceId
    {
        public CreateChildDeploymentCommand(
            ExternalServerTaskId externalId,
            SpaceId spaceId,
            ServerTaskId parentServerTaskId, 
            DeployReleaseVariablesDto variables,
            DeploymentPropagatedParametersDto propagatedParameters)
        {
            ExternalId = externalId;
            SpaceId = spaceId;
            ParentServerTaskId = parentServerTaskId;
            Variables = variables;
            PropagatedParameters = propagatedParameters;
        }

        public ExternalServerTaskId ExternalId { get; }

        public SpaceId SpaceId { get; }

        public ServerTaskId ParentServerTaskId { get; }

        public DeployReleaseVariablesDto Variables { get; }

        public DeploymentPropagatedParametersDto PropagatedParameters { get; }

        /// <summary>
        /// Shared task-based handling treats the command as belonging to the parent task.
        /// </summary>
        ServerTaskId IHaveServerTaskId.ServerTaskId => ParentServerTaskId;
    }
}
