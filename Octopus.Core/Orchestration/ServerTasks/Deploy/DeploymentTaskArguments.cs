using Octopus.Server.MessageContracts.Features.Projects.Releases.Deployments;

namespace Octopus.Server.Orchestration.ServerTasks.Deploy
{
    /// <summary>
    /// The arguments of a "Deploy" server task.
    /// </summary>
    public class DeploymentTaskArguments
    {
        public DeploymentTaskArguments(DeploymentId deploymentId)
        {
            DeploymentId = deploymentId;
        }

        public DeploymentId DeploymentId { get; }
    }
}
