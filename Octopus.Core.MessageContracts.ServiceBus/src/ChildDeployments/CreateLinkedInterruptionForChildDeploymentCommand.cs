/*
 * Command asking for an interruption on the parent deployment that is linked to a child
 * deployment's task. It carries the parent deployment's project, environment and optional tenant,
 * the instructions and title to show, and a correlation id for task log output. All values are
 * fixed at construction.
 */
using Octopus.Server.MessageContracts;
using Octopus.Server.MessageContracts.Diagnostics;
using Octopus.Server.MessageContracts.Features.DeploymentEnvironments;
using Octopus.Server.MessageContracts.Features.Projects;
using Octopus.Server.MessageContracts.Features.Projects.Releases.Deployments;
using Octopus.Server.MessageContracts.Features.ServerTasks;
using Octopus.Server.MessageContracts.Features.Spaces;
using Octopus.Server.MessageContracts.Features.Tenants;

namespace Octopus.Core.MessageContracts.ServiceBus.ChildDeployments
{
    public class CreateLinkedInterruptionForChildDeploymentCommand : NServiceBus.ICommand, IHaveServerTaskId, IHaveSpaceId
    {
        /// <summary>
        /// Both task ids are ServerTaskId and the child comes before the parent, so swapping the
        /// arguments compiles without warning and links the interruption to the wrong task.
        /// </summary>
        public CreateLinkedInterruptionForChildDeploymentCommand(SpaceId spaceId,
            string instructions,
            DeploymentId parentDeploymentId,
            ServerTaskId childServerTaskId,
            ServerTaskId parentServerTaskId,
            ProjectId projectId,
            DeploymentEnvironmentId environmentId,
            TenantId? tenantId,
            CorrelationId taskLogCorrelationId,
            string title)
        {
            SpaceId = spaceId;
            Instructions = instructions;
            ParentDeploymentId = parentDeploymentId;
            ChildServerTaskId = childServerTaskId;
            ParentServerTaskId = parentServerTaskId;
            ProjectId = projectId;
            EnvironmentId = environmentId;
            // Null when the parent deployment has no tenant.
            TenantId = tenantId;
            TaskLogCorrelationId = taskLogCorrelationId;
            Title = title;
        }
        public SpaceId SpaceId { get; }
        public string Instructions { get; }
        public DeploymentId ParentDeploymentId { get; }
        public ServerTaskId ChildServerTaskId { get; }
        public ServerTaskId ParentServerTaskId { get; }
        public ProjectId ProjectId { get; }
        public DeploymentEnvironmentId EnvironmentId { get; }
        public TenantId? TenantId { get; }
        /// <summary>
        /// Correlation id used to tie log output to the parent task's log.
        /// </summary>
        public CorrelationId TaskLogCorrelationId { get; }
        public string Title { get; }

        /// <summary>
        /// Interface consumers receive the parent task id.
        /// </summary>
        ServerTaskId IHaveServerTaskId.ServerTaskId => ParentServerTaskId;
    }
}
