/*
 * Event published when a child deployment is interrupted, linking the parent task, the child task
 * and deployment, and the interruptions raised. Shared handlers that read IHaveServerTaskId get
 * the parent task, not the child.
 */
using Octopus.Server.MessageContracts;
using Octopus.Server.MessageContracts.Features.Projects.Releases.Deployments;
using Octopus.Server.MessageContracts.Features.ServerTasks;
using Octopus.Server.MessageContracts.Features.Spaces;

namespace Octopus.Core.MessageContracts.ServiceBus.ChildDeployments
{
    [MessageContract]
    public class ChildDeploymentInterruptedServiceBusEvent : IEvent, IHaveExternalServerTaskId, IHaveServerTaskId
    {
        public ChildDeploymentInterruptedServiceBusEvent(
            ExternalServerTaskId externalId,
            ServerTaskId parentServerTaskId,
            ServerTaskId childServerTaskId,
            SpaceId spaceId,
            DeploymentId childDeploymentId,
            InterruptionId[]? interruptionIds)
        {
            ExternalId = externalId;
            ParentServerTaskId = parentServerTaskId;
            ChildServerTaskId = childServerTaskId;
            SpaceId = spaceId;
            ChildDeploymentId = childDeploymentId;
            // The null-forgiving operator only silences the nullability warning, so a null array
            // passed in is stored as null despite the non-nullable property type.
            InterruptionIds = interruptionIds!;
        }

        public ExternalServerTaskId ExternalId { get; }

        public ServerTaskId ParentServerTaskId { get; }

        public ServerTaskId ChildServerTaskId { get; }

        public SpaceId SpaceId { get; }

        /// <summary>
        /// Declared nullable even though the constructor requires a non-null DeploymentId.
        /// </summary>
        public DeploymentId? ChildDeploymentId { get; }

        public InterruptionId[] InterruptionIds { get; }

        /// <summary>
        /// Explicit mapping means code using the interface sees ParentServerTaskId, while
        /// ChildServerTaskId is reachable only through the concrete type.
        /// </summary>
        ServerTaskId IHaveServerTaskId.ServerTaskId => ParentServerTaskId;
    }
}
