/*
 * Pairs a deployment id with a server task id. Both properties are get-only and set once by the
 * public constructor, so the pair cannot change after construction.
 */
using System.ComponentModel.DataAnnotations;
using Octopus.Server.MessageContracts.Features.Projects.Releases.Deployments;
using Octopus.Server.MessageContracts.Features.ServerTasks;

namespace Octopus.Server.Extensibility.Projects.CreateExecutions.MessageContracts
{
    public class DeploymentServerTask
    {
        /// <summary>
        /// This constructor is protected and assigns nothing, so both ids stay unset and the
        /// Required checks below apply to them.
        /// </summary>
        protected DeploymentServerTask()
        {
        }

        public DeploymentServerTask(DeploymentId deploymentId, ServerTaskId serverTaskId)
        {
            DeploymentId = deploymentId;
            ServerTaskId = serverTaskId;
        }

        [Required]
        public DeploymentId DeploymentId { get; }

        [Required]
        public ServerTaskId ServerTaskId { get; }
    }
}
