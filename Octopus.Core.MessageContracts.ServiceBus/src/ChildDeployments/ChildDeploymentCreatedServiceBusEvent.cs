/*
 * Reports that a child deployment was created for a parent server task. It carries the identifiers
 * of the external task, the space, the parent and child tasks and the child deployment. It also
 * holds three strings: a release description, a web URL for the child deployment and a log message
 * about the deployment mode. Every value is set once in the constructor and exposed read-only.
 */
using Octopus.Server.MessageContracts.Features.Projects.Releases.Deployments;
using Octopus.Server.MessageContracts.Features.ServerTasks;
using Octopus.Server.MessageContracts.Features.Spaces;

namespace Octopus.Core.MessageContracts.ServiceBus.ChildDeployments
{
    public class ChildDeploymentCreatedServiceBusEvent : IChildDeploymentCreationOutcomeServiceBusEvent
    {
        public ChildDeploymentCreatedServiceBusEvent(ExternalServerTaskId externalId, SpaceId spaceId, ServerTaskId parentServerTaskId, ServerTaskId childServerTaskId, DeploymentId childDeploymentId, string releaseDescription, string childDeploymentWebUrl, string deploymentModeLogMessage)
        {
            ExternalId = externalId;
            SpaceId = spaceId;
            ParentServerTaskId = parentServerTaskId;
            ChildServerTaskId = childServerTaskId;
            ChildDeploymentId = childDeploymentId;
            ReleaseDescription = releaseDescription;
            ChildDeploymentWebUrl = childDeploymentWebUrl;
            DeploymentModeLogMessage = deploymentModeLogMessage;
        }

        public ExternalServerTaskId ExternalId { get; }
        
        public SpaceId SpaceId { get; }
        
        public ServerTaskId ParentServerTaskId { get; }
        
        public ServerTaskId ChildServerTaskId { get; }

        public DeploymentId ChildDeploymentId { get; }

        public string ReleaseDescription { get; }

        public string ChildDeploymentWebUrl { get; }

        public string DeploymentModeLogMessage { get; }
        
        /// <summary>
        /// Through IHaveServerTaskId this event answers with the parent task id, as the other child
        /// deployment events do.
        /// </summary>
        ServerTaskId IHaveServerTaskId.ServerTaskId => ParentServerTaskId;
    }
}
