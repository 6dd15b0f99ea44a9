/*
 * Wraps the DeploymentServerTask array returned for an untenanted deployment command. Each entry
 * pairs a deployment id with a server task id, and the single constructor stores the array as
 * given.
 */
using System.ComponentModel.DataAnnotations;
using System.Runtime.CompilerServices;
using Octopus.Server.MessageContracts.Base;
using Octopus.Server.MessageContracts.Features.Projects.Releases.Deployments;
using Octopus.Server.MessageContracts.Features.ServerTasks;

namespace Octopus.Server.Extensibility.Projects.CreateExecutions.MessageContracts
{
    public class CreateDeploymentUntenantedResponseV1 : IResponse
    {
        public CreateDeploymentUntenantedResponseV1(DeploymentServerTask[] deploymentServerTasks)
        {
            DeploymentServerTasks = deploymentServerTasks;
        }

        /// <summary>
        /// RequiredAttribute fails only when the array is null, so an empty array passes.
        /// </summary>
        [Required]
        public DeploymentServerTask[] DeploymentServerTasks { get; set; }
    }
}
